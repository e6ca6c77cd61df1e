using System.Windows;

namespace WindowsDesktop.Windows
{
    /// <summary>
    /// Interaction logic for UpdateAvailableWindow.xaml
    /// </summary>
    public partial class UpdateAvailableWindow : Window
    {
        /// <summary>
        /// Window whose layout and content are defined in the matching XAML file.
        /// </summary>
        public UpdateAvailableWindow()
        {
            InitializeComponent();
        }
    }
}
