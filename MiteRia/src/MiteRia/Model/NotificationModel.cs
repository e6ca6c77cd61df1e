/*
 * Listens for alerts from the notification center and decides how each one is shown. The
 * constructor hooks the handler. Each non-null alert is then either shown once, or, when the
 * device setting asks for continuous repage, shown again every 20 seconds until this device has
 * answered it or the alert can no longer be fetched.
 */
using MiteRia.Abstractions;
using MiteRia.Access.Interface;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using System;
using Util.Logger;
using Util.Dispatcher;
using System.Threading;
using Util.Extensions;

namespace MiteRia.Model
{
    public class NotificationModel : INotificationModel
    {
        #region Private Members

        private INotificationCenter _notificationCenter = null;
        private INotification _notification = null;
        private IDeviceSettingsModel _deviceSettingsModel = null;
        private IAlertModel _alertModel = null;
        private int deviceId = -1;

        #endregion

        #region Public Constructor

        public NotificationModel(INotificationCenter notificationCenter,
            INotification notification,
            IDeviceSettingsModel deviceSettingsModel,
            IAlertModel alertModel)
        {
            _notificationCenter = notificationCenter;
            _notification = notification;
            _deviceSettingsModel = deviceSettingsModel;
            _alertModel = alertModel;

            // Subscribing in the constructor means the handler is live as soon as the model is
            // resolved. StartupModel registers it as a singleton, so it is attached once.
            _notificationCenter.AlertReceivedEvent = _notificationCenter.AlertReceivedEvent + HandleAlertReceived;
        }

        #endregion

        #region Event Handlers

        private void HandleAlertReceived(object sender, A91EventArgs e)
        {
            IAlert alert = e.Alert;
            if (alert != null)
            {
                // In continuous mode, alerts flagged ReceivedFromGetAllVolatileData are paged too.
                // Only the single-show path skips them.
                if (_deviceSettingsModel.SelectContinuousRepage())
                {
                    PerformContinuousRepage(alert);
                }
                else
                {
                    if (!alert.ReceivedFromGetAllVolatileData)
                    {
                        _notification.ShowAlertNotification(alert);
                    }
                }
            }

        }

        #endregion

        #region Helpers

        /// <summary>
        /// Runs as async void, so HandleAlertReceived returns at the first await while paging
        /// continues in the background. If the device id does not parse as an integer, the alert is
        /// not shown at all.
        /// </summary>
        private async void PerformContinuousRepage(IAlert alert)
        {
            int deviceId = -1;
            if (int.TryParse(_deviceSettingsModel.GetDeviceCode().GetDeviceId(), out deviceId))
            {
                A91Logger.WriteLine($"Begin continuous paging for alert: {alert.Id}");
                bool responded = false;
                while (!responded)
                {
                    A91Logger.WriteLine($"Posting a continuous notification for alert: {alert.Id}");
                    _notification.ShowAlertNotification(alert);
                    // Each round shows the alert, waits 20 seconds, then refetches it to check
                    // this device's answer.
                    await System.Threading.Tasks.Task.Delay(20000);

                    IAlert responseCheck = await _alertModel.GetAlert(alert.Id);
                    // A null refetch ends paging, as happens when the alert can no longer be
                    // retrieved.
                    if (responseCheck == null)
                        break;
                    responseCheck.AllResponses.TryGetValue(deviceId, out string response);
                    // A response of "watch", or none at all, keeps paging. Any other non-empty
                    // value, such as "respond", stops the loop.
                    if (!string.IsNullOrEmpty(response) && !"watch".Equals(response))
                    {
                        responded = true;
                    }
                }
                A91Logger.WriteLine($"Completed repaging for alert: {alert.Id}");
            }
        }

        #endregion
    }
}
