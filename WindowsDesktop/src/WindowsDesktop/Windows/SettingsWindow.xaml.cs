/*
 * Keeps the settings window open while agency settings are saving by cancelling Closing. After the
 * window has closed, it calls WindowClosed on the view model.
 */
using System.ComponentModel;
using WindowsDesktop.Windows.ViewModels;

using System.Windows;

namespace WindowsDesktop.Windows
{
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
            Closed += SettingsWindow_Closed;
            Closing += SettingsWindow_Closing;
        }

        private void SettingsWindow_Closed(object sender, System.EventArgs e)
        {
            if (DataContext is SettingsWindowViewModel)
            {
                ((SettingsWindowViewModel)DataContext).WindowClosed();
            }
        }

        private void SettingsWindow_Closing(object sender, CancelEventArgs e)
        {
            if (DataContext is SettingsWindowViewModel)
            {
                // Example: if the user closes during a save, Cancel keeps the window open. Closed
                // then does not fire, so WindowClosed is not called.
                if (((SettingsWindowViewModel)DataContext).AgencySettingsViewModel.SavingInProgress)
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
