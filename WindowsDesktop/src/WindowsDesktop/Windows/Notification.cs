/*
 * Shows an alert as a toast window and plays a ringtone. The work runs on the UI thread through
 * the dispatch helper, since WPF windows must be created on a dispatcher thread. The toast's view
 * model comes from the Ioc container and is configured with the window, a fixed title, the alert's
 * description and its id.
 */
using MiteRia.Abstractions;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using Util.Dispatcher;
using Util.Ioc;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Windows
{
    /// <summary>
    /// Shows a received alert as a toast (NotificationWindow) that opens the alert when clicked, with the ringtone chosen for its agency.
    /// </summary>
    public class Notification : INotification
    {
        private IDispatchHelper _dispatchHelper;
        private IRingtonePlayer _ringtonePlayer;
        private IDeviceSettingsModel _deviceSettingsModel;

        public Notification(IDispatchHelper dispatchHelper, IRingtonePlayer ringtonePlayer, IDeviceSettingsModel deviceSettingsModel)
        {
            _dispatchHelper = dispatchHelper;
            _ringtonePlayer = ringtonePlayer;
            _deviceSettingsModel = deviceSettingsModel;
        }

        public void ShowAlertNotification(IAlert alert)
        {
            // Window creation, showing and playback all happen inside this one UI-thread callback.
            _dispatchHelper.DispatchUIThread(() =>
            {
                NotificationWindow w = new NotificationWindow();
                INotificationWindowViewModel m = Ioc.Container.GetInstance<INotificationWindowViewModel>();
                m.Configure(w, "Alert!", alert.Description, alert.Id);
                w.DataContext = m;

                w.Show();
                // Playback starts after Show; both the ringtone and whether to override silent
                // mode are chosen by the alert's agency.
                _ringtonePlayer.PlayRingtone(_deviceSettingsModel.SelectRingtone(alert.Agency), _deviceSettingsModel.SelectOverrideSilent(alert.Agency));
            });
        }
    }
}
