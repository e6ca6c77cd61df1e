/*
 * Copies each change in a password box into the settings view model's DeviceCode, because WPF's
 * PasswordBox.Password is not a bindable property.
 */
using System.Windows;
using System.Windows.Controls;
using Cyvatia.Controls.ViewModels;
using MiteRia.NavigationService.Interface;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for GeneralSettingsControl.xaml
    /// </summary>
    public partial class GeneralSettingsControl : UserControl
    {
        public GeneralSettingsControl()
        {
            InitializeComponent();
            DeviceCodeBox.PasswordChanged += DeviceCodeBox_PasswordChanged;
        }

        private void DeviceCodeBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A null DataContext or one of another type is ignored, and the view model is left
            // unchanged.
            if (DataContext is GeneralSettingsControlViewModel model)
                model.DeviceCode = DeviceCodeBox.Password;
        }
    }
}
