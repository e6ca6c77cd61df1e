/*
 * Declares a hub of twenty-four settable handler slots covering alerts, responses, assignments,
 * duty status, chat, settings changes, GPS and bearing updates, map interaction, feedback, XMPP
 * status and notifications. Seven void methods take the matching UI actions. It is IDisposable.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using System;
using Util.Extensions;

namespace MiteRia.Notifications.Interface
{
    public interface INotificationCenter : IDisposable
    {
        /// <summary>
        /// Each slot is a settable property, not an event, so assigning with = replaces every
        /// handler already attached, while += through the property adds one more.
        /// </summary>
        EventHandler<A91EventArgs> PositionUpdateReceivedEvent { get; set; }
        EventHandler<A91EventArgs> AlertResponseReceivedEvent { get; set; }
        EventHandler<A91EventArgs> DeviceAssignmentChangeEvent { get; set; }
        EventHandler<A91EventArgs> DeviceDutyStatusChangeEvent { get; set; }
        EventHandler<A91EventArgs> AlertContextChangeEvent { get; set; }
        EventHandler<A91EventArgs> ChatMessageReceivedEvent { get; set; }
        EventHandler<A91EventArgs> AlertReceivedEvent { get; set; }
        EventHandler<A91EventArgs> UpdateChatEnabledEvent { get; set; }
        EventHandler<A91EventArgs> AlertNotificationSelectedEvent { get; set; }
        /// <summary>
        /// These five, together with MapRoutingModeChangedEvent, have the same names as the six
        /// events of IDeviceSettingsModel.
        /// </summary>
        EventHandler<A91EventArgs> DebugModeChangedEvent { get; set; }
        EventHandler<A91EventArgs> MarkerSizeChangedEvent { get; set; }
        EventHandler<A91EventArgs> DefaultCoordinateChangedEvent { get; set; }
        EventHandler<A91EventArgs> AutomaticCallRoutingChangedEvent { get; set; }
        EventHandler<A91EventArgs> AVLReportingChangedEvent { get; set; }
        EventHandler<A91EventArgs> GpsPositionUpdateEvent { get; set; }
        EventHandler<A91EventArgs> BearingUpdateEvent { get; set; }
        EventHandler<A91EventArgs> UserZoomMapEvent { get; set; }
        EventHandler<A91EventArgs> UserPanMapEvent { get; set; }
        EventHandler<A91EventArgs> MapTypeChangeEvent { get; set; }
        EventHandler<A91EventArgs> CreateNewLocationEvent { get; set; }
        EventHandler<A91EventArgs> RequestToSendFeedback { get; set; }
        EventHandler<A91EventArgs> XmppConnectionStatusChangedEvent { get; set; }
        EventHandler<A91EventArgs> NotificationReceivedEvent { get; set; }
        EventHandler<A91EventArgs> MapRoutingModeChangedEvent { get; set; }

        void SetAlertContext(IAlert alert);
        void AlertNotificationSelected(IAlert alert);
        /// <summary>
        /// Zoom and pan directions are plain strings, and the interface defines no allowed values.
        /// </summary>
        void UserIsZoomingMap(string direction);
        void UserIsPanningMap(string direction);
        void ChangeMapType(CyvatiaMapStyle type);
        void CreateNewLocation();
        void RequestedToSendFeedback();
    }
}
