/*
 * Code-behind that only loads the window's XAML content.
 */
using System.Windows;

namespace WindowsDesktop.Windows
{
    public partial class ForgotPasswordWindow : Window
    {
        public ForgotPasswordWindow()
        {
            InitializeComponent();
        }
    }
}
