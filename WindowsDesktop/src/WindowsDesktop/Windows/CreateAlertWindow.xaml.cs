/*
 * Calls WindowClosed on a CreateAlertWindowViewModel DataContext as soon as closing starts; any
 * other DataContext is ignored.
 */
using System.ComponentModel;
using WindowsDesktop.Windows.ViewModels;

using System.Windows;

namespace WindowsDesktop.Windows
{
    public partial class CreateAlertWindow : Window
    {
        public CreateAlertWindow()
        {
            InitializeComponent();
            Closing += CreateAlertWindow_Closing;
        }

        private void CreateAlertWindow_Closing(object sender, CancelEventArgs e)
        {
            if (DataContext is CreateAlertWindowViewModel)
            {
                ((CreateAlertWindowViewModel)DataContext).WindowClosed();
            }

        }
    }
}
