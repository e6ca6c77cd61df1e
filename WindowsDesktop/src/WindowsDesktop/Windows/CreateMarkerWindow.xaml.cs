using System.Windows;

namespace WindowsDesktop.Windows
{
    /// <summary>
    /// Interaction logic for CreateMarkerWindow.xaml
    /// </summary>
    public partial class CreateMarkerWindow : Window
    {
        /// <summary>
        /// Only builds the XAML content; this code-behind adds no handlers.
        /// </summary>
        public CreateMarkerWindow()
        {
            InitializeComponent();
        }
    }

}
