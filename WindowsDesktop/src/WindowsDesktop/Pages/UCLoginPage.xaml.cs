/*
 * Code-behind for the login page that passes view events on to its view model. The password text
 * is copied on every change, and focus and mouse events each execute a view model command with a
 * null parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MiteRia.NavigationService.Interface;
using WindowsDesktop.Pages.ViewModels;

namespace WindowsDesktop.Pages
{
    /// <summary>
    /// Interaction logic for UCLoginPage.xaml
    /// </summary>
    public partial class UCLoginPage : Page, IViewFor<UCLoginPageViewModel>
    {
        public UCLoginPage()
        {
            InitializeComponent();
        }

        private UCLoginPageViewModel ViewModel
        {
            // DataContext must be a UCLoginPageViewModel whenever a handler fires. Any other type
            // makes the cast throw, and null makes the handler throw when it is used.
            get { return (UCLoginPageViewModel)DataContext; }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The whole password is copied on each change, because the handler does this
            // assignment itself rather than going through a binding.
            ViewModel.Password = PasswordBox.Password;
        }

        private void EmailBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel.EmailBoxGotKeyboardFocusCommand.Execute(null);
        }

        private void EmailBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel.EmailBoxLostKeyboardFocusCommand.Execute(null);
        }

        private void DeviceCodeButton_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.DeviceCodeButtonMouseEnterCommand.Execute(null);
        }

        private void DeviceCodeButton_MouseLeave(object sender, MouseEventArgs e)
        {
            ViewModel.DeviceCodeButtonMouseLeaveCommand.Execute(null);
        }
    }
}
