using System.Windows;

namespace WindowsDesktop.Windows
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// Window whose layout and content are defined in the matching XAML file.
        /// </summary>
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
