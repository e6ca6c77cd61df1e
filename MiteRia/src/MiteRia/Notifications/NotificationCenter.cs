/*
 * Relays events from the XMPP ingestor, the communication, device-settings, position and Cyvatia
 * models to the rest of the app through one set of public event properties, and lets UI code raise
 * a few events of its own. The constructor attaches a private forwarding handler to each source
 * that is not null. Each handler re-raises the matching public event with the same arguments. The
 * public methods build fresh A91EventArgs and raise events that no source feeds. Dispose detaches
 * exactly the handlers the constructor attached, so the two lists must be kept in step.
 */
using MiteRia.Data;
using MiteRia.Ingestor.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using System;
using Util.Extensions;
namespace MiteRia.Notifications
{
    public class NotificationCenter : INotificationCenter
    {
        /// <summary>
        /// The five sources are kept only so that Dispose can detach from the same instances the
        /// constructor attached to. Any of them may be null, and then its events are simply never
        /// relayed.
        /// </summary>
        private IXMPPIngestor _xmppIngestor;
        private ICommunicationModel _communicationModel;
        private IDeviceSettingsModel _deviceSettingsModel;
        private IPositionModel _positionModel;
        private ICyvatiaModel _cyvatiaModel;
        /// <summary>
        /// Each public event is a read/write property of delegate type over a private field-like
        /// event. A subscriber's += on the property reads the current delegate, combines it and
        /// writes it back. A plain = replaces every existing subscriber, and assigning null removes
        /// them all.
        /// </summary>
        public EventHandler<A91EventArgs> PositionUpdateReceivedEvent { get => _positionUpdateReceivedEvent; set => _positionUpdateReceivedEvent = value; }
        private event EventHandler<A91EventArgs> _positionUpdateReceivedEvent;

        public EventHandler<A91EventArgs> AlertResponseReceivedEvent { get => _alertResponseReceivedEvent; set => _alertResponseReceivedEvent = value; }
        private event EventHandler<A91EventArgs> _alertResponseReceivedEvent;
   
        public EventHandler<A91EventArgs> DeviceAssignmentChangeEvent { get => _deviceAssignmentChangeEvent; set => _deviceAssignmentChangeEvent = value; }
        private event EventHandler<A91EventArgs> _deviceAssignmentChangeEvent;

        /// <summary>
        /// Fed only by the Cyvatia model's DeviceFromDutyStatusEvent, not by the XMPP ingestor.
        /// </summary>
        public EventHandler<A91EventArgs> DeviceDutyStatusChangeEvent { get => _deviceDutyStatusChangeEvent; set => _deviceDutyStatusChangeEvent = value; }
        private event EventHandler<A91EventArgs> _deviceDutyStatusChangeEvent;

        /// <summary>
        /// Raised only from SetAlertContext; no source event feeds it.
        /// </summary>
        public EventHandler<A91EventArgs> AlertContextChangeEvent { get => _alertContextChangeEvent; set => _alertContextChangeEvent = value; }
        private event EventHandler<A91EventArgs> _alertContextChangeEvent;

        public EventHandler<A91EventArgs> ChatMessageReceivedEvent { get => _chatMessageReceivedEvent; set => _chatMessageReceivedEvent = value; }
        private event EventHandler<A91EventArgs> _chatMessageReceivedEvent;

        /// <summary>
        /// Fed by two sources, the XMPP ingestor's AlertReceivedEvent and the Cyvatia model's
        /// AlertFromVolatileDataEvent. Subscribers cannot tell them apart except by the forwarded
        /// sender.
        /// </summary>
        public EventHandler<A91EventArgs> AlertReceivedEvent { get => _alertReceivedEvent; set => _alertReceivedEvent = value; }

        private event EventHandler<A91EventArgs> _alertReceivedEvent;
        /// <summary>
        /// Fed by the Cyvatia model's ChatVisibilityFromVolatileDataEvent.
        /// </summary>
        public EventHandler<A91EventArgs> UpdateChatEnabledEvent { get => _updateChatEnabledEvent; set => _updateChatEnabledEvent = value; }

        private event EventHandler<A91EventArgs> _updateChatEnabledEvent;

        /// <summary>
        /// Raised only from AlertNotificationSelected.
        /// </summary>
        public EventHandler<A91EventArgs> AlertNotificationSelectedEvent { get => _alertNotificationSelectedEvent; set => _alertNotificationSelectedEvent = value; }

        private event EventHandler<A91EventArgs> _alertNotificationSelectedEvent;

        public EventHandler<A91EventArgs> DebugModeChangedEvent { get => _debugModeChangedEvent; set => _debugModeChangedEvent = value; }

        private event EventHandler<A91EventArgs> _debugModeChangedEvent;

        public EventHandler<A91EventArgs> MarkerSizeChangedEvent { get => _markerSizeChangedEvent; set => _markerSizeChangedEvent = value; }

        private event EventHandler<A91EventArgs> _markerSizeChangedEvent;

        public EventHandler<A91EventArgs> DefaultCoordinateChangedEvent { get => _defaultCoordinateChangedEvent; set => _defaultCoordinateChangedEvent = value; }

        private event EventHandler<A91EventArgs> _defaultCoordinateChangedEvent;

        public EventHandler<A91EventArgs> AutomaticCallRoutingChangedEvent { get => _automaticCallRoutingChangedEvent; set => _automaticCallRoutingChangedEvent = value; }

        private event EventHandler<A91EventArgs> _automaticCallRoutingChangedEvent;

        public EventHandler<A91EventArgs> MapRoutingModeChangedEvent { get => _mapRoutingModeChangedEvent; set => _mapRoutingModeChangedEvent = value; }

        private event EventHandler<A91EventArgs> _mapRoutingModeChangedEvent;

        public EventHandler<A91EventArgs> AVLReportingChangedEvent { get => _avlReportingChangedEvent; set => _avlReportingChangedEvent = value; }

        private event EventHandler<A91EventArgs> _avlReportingChangedEvent;

        /// <summary>
        /// Fed by the position model's PositionUpdateEvent. It is separate from
        /// PositionUpdateReceivedEvent, which comes from the XMPP ingestor.
        /// </summary>
        public EventHandler<A91EventArgs> GpsPositionUpdateEvent { get => _gpsPositionUpdateEvent; set => _gpsPositionUpdateEvent = value; }

        private event EventHandler<A91EventArgs> _gpsPositionUpdateEvent;

        public EventHandler<A91EventArgs> BearingUpdateEvent { get => _bearingUpdateEvent; set => _bearingUpdateEvent = value; }

        private event EventHandler<A91EventArgs> _bearingUpdateEvent;

        /// <summary>
        /// UserZoomMapEvent, UserPanMapEvent, MapTypeChangeEvent, CreateNewLocationEvent and
        /// RequestToSendFeedback are raised only by the public methods further down.
        /// </summary>
        public EventHandler<A91EventArgs> UserZoomMapEvent { get => _userZoomMapEvent; set => _userZoomMapEvent = value; }

        private event EventHandler<A91EventArgs> _userZoomMapEvent;

        public EventHandler<A91EventArgs> UserPanMapEvent { get => _userPanMapEvent; set => _userPanMapEvent = value; }

        private event EventHandler<A91EventArgs> _userPanMapEvent;

        public EventHandler<A91EventArgs> MapTypeChangeEvent { get => _mapTypeChangeEvent; set => _mapTypeChangeEvent = value; }

        private event EventHandler<A91EventArgs> _mapTypeChangeEvent;

        public EventHandler<A91EventArgs> CreateNewLocationEvent { get => _createNewLocationEvent; set => _createNewLocationEvent = value; }

        private event EventHandler<A91EventArgs> _createNewLocationEvent;

        public EventHandler<A91EventArgs> RequestToSendFeedback { get => _requestToSendFeedback; set => _requestToSendFeedback = value; }

        private event EventHandler<A91EventArgs> _requestToSendFeedback;

        public EventHandler<A91EventArgs> XmppConnectionStatusChangedEvent { get => _xmppConnectionStatusChangedEvent; set => _xmppConnectionStatusChangedEvent = value; }
        private event EventHandler<A91EventArgs> _xmppConnectionStatusChangedEvent;

        /// <summary>
        /// Unlike the other relayed events, this one is raised with the notification center itself
        /// as sender (see HandleNotificationReceivedEvent).
        /// </summary>
        public EventHandler<A91EventArgs> NotificationReceivedEvent { get => _notificationReceivedEvent; set => _notificationReceivedEvent = value; }
        private event EventHandler<A91EventArgs> _notificationReceivedEvent;

        /// <summary>
        /// Null arguments are accepted; only the non-null sources get handlers. Every subscription
        /// made here is undone in Dispose. Until Dispose runs, each source holds a reference to
        /// this instance through its handler delegates.
        /// </summary>
        public NotificationCenter(IXMPPIngestor xmppIngestor, 
            ICommunicationModel communicationModel, 
            IDeviceSettingsModel deviceSettingsModel, 
            IPositionModel positionModel, 
            ICyvatiaModel cyvatiaModel)
        {
            _xmppIngestor = xmppIngestor;
            _communicationModel = communicationModel;
            _deviceSettingsModel = deviceSettingsModel;
            _positionModel = positionModel;
            _cyvatiaModel = cyvatiaModel;
    
            if (_xmppIngestor != null)
            {
                // The same HandleAlertReceivedEvent method is also attached to the Cyvatia model
                // further down, so both sources end up in AlertReceivedEvent.
                _xmppIngestor.AlertReceivedEvent += HandleAlertReceivedEvent;
                _xmppIngestor.PositionUpdateReceivedEvent += HandlePositionUpdateReceivedEvent;
                _xmppIngestor.AlertResponseReceivedEvent += HandleAlertResponseReceivedEvent;
                _xmppIngestor.DeviceAssignmentChangeEvent += HandleDeviceAssignmentChangeEvent;
                _xmppIngestor.ChatMessageReceivedEvent += HandleChatMessageReceivedEvent;
                _xmppIngestor.NotificationReceivedEvent += HandleNotificationReceivedEvent;
            }
            if (_deviceSettingsModel != null)
            {
                _deviceSettingsModel.DebugModeChangedEvent += HandleDebugModeChangedEvent;
                _deviceSettingsModel.MarkerSizeChangedEvent += HandleMarkerSizeChangedEvent;
                _deviceSettingsModel.DefaultCoordinateChangedEvent += HandleDefaultCoordinateChangedEvent;
                _deviceSettingsModel.AutomaticCallRoutingChangedEvent += HandleAutomaticCallRoutingChangedEvent;
                _deviceSettingsModel.AVLReportingChangedEvent += HandleAVLReportingChangedEvent;
                _deviceSettingsModel.MapRoutingModeChangedEvent += HandleMapRoutingModeChangedEvent;
            }
            if (_positionModel != null)
            {
                // The position model's PositionUpdateEvent goes to GpsPositionUpdateEvent, not to
                // PositionUpdateReceivedEvent.
                _positionModel.PositionUpdateEvent += HandleGpsPositionUpdateEvent;
                _positionModel.BearingUpdateEvent += HandleBearingUpdateEvent;
            }
            if (_communicationModel != null)
            {
                _communicationModel.XmppConnectionStatusChanged += HandleXmppConnectionStatusChanged;
            }
            if (_cyvatiaModel != null)
            {
                // Second source for HandleAlertReceivedEvent. Removing it here without also
                // removing it in Dispose would leave the Cyvatia model holding this instance.
                _cyvatiaModel.AlertFromVolatileDataEvent += HandleAlertReceivedEvent;
                _cyvatiaModel.ChatVisibilityFromVolatileDataEvent += HandleUpdateChatEnabledEvent;
                _cyvatiaModel.DeviceFromDutyStatusEvent += HandleDeviceDutyStatusChangeEvent;
            }
        }

    

        /// <summary>
        /// Every forwarding handler checks for subscribers and then invokes the public event with
        /// the original sender and the same argument object. Subscribers therefore see the XMPP
        /// ingestor or model as sender, not this class.
        /// </summary>
        private void HandlePositionUpdateReceivedEvent(object sender, A91EventArgs e)
        {
            //Inform subscribers
            if (PositionUpdateReceivedEvent != null)
            {
                PositionUpdateReceivedEvent(sender, e);
            }
        }


        private void HandleAlertResponseReceivedEvent(object sender, A91EventArgs e)
        {
            //Inform subscribers
            if (AlertResponseReceivedEvent != null)
            {
                AlertResponseReceivedEvent(sender, e);
            }
        }

        private void HandleDeviceAssignmentChangeEvent(object sender, A91EventArgs e)
        {
            //Inform subscribers
            if (DeviceAssignmentChangeEvent != null)
            {
                DeviceAssignmentChangeEvent(sender, e);
            }
        }

        private void HandleDeviceDutyStatusChangeEvent(object sender, A91EventArgs e)
        {
            //Inform subscribers
            if (DeviceDutyStatusChangeEvent != null)
            {
                DeviceDutyStatusChangeEvent(sender, e);
            }
        }

        /// <summary>
        /// Called for alerts from both the XMPP ingestor and the Cyvatia model.
        /// </summary>
        private void HandleAlertReceivedEvent(object sender, A91EventArgs e)
        {
            if (AlertReceivedEvent != null)
            {
                AlertReceivedEvent(sender, e);
            }
        }

        private void HandleUpdateChatEnabledEvent(object sender, A91EventArgs e)
        {
            if (UpdateChatEnabledEvent != null)
            {
                UpdateChatEnabledEvent(sender, e);
            }
        }

        private void HandleChatMessageReceivedEvent(object sender, A91EventArgs e)
        {
            if (ChatMessageReceivedEvent != null)
            {
                ChatMessageReceivedEvent(sender, e);
            }
        }

        private void HandleDebugModeChangedEvent(object sender, A91EventArgs e)
        {
            if (DebugModeChangedEvent != null)
            {
                DebugModeChangedEvent(sender, e);
            }
        }

        private void HandleMarkerSizeChangedEvent(object sender, A91EventArgs e)
        {
            if (MarkerSizeChangedEvent != null)
            {
                MarkerSizeChangedEvent(sender, e);
            }
        }

        private void HandleDefaultCoordinateChangedEvent(object sender, A91EventArgs e)
        {
            if (DefaultCoordinateChangedEvent != null)
            {
                DefaultCoordinateChangedEvent(sender, e);
            }
        }

        private void HandleAutomaticCallRoutingChangedEvent(object sender, A91EventArgs e)
        {
            if (AutomaticCallRoutingChangedEvent != null)
            {
                AutomaticCallRoutingChangedEvent(sender, e);
            }
        }


        private void HandleMapRoutingModeChangedEvent(object sender, A91EventArgs e)
        {
            if (MapRoutingModeChangedEvent != null)
            {
                MapRoutingModeChangedEvent(sender, e);
            }
        }

       private void HandleAVLReportingChangedEvent(object sender, A91EventArgs e)
        {
            if (AVLReportingChangedEvent != null)
            {
                AVLReportingChangedEvent(sender, e);
            }
        }

        private void HandleGpsPositionUpdateEvent(object sender, A91EventArgs e)
        {
            if (GpsPositionUpdateEvent != null)
            {
                GpsPositionUpdateEvent(sender, e);
            }
        }

        private void HandleBearingUpdateEvent(object sender, A91EventArgs e)
        {
            if (BearingUpdateEvent != null)
            {
                BearingUpdateEvent(sender, e);
            }
        }

        /// <summary>
        /// Replaces the sender with this instance, so subscribers of NotificationReceivedEvent
        /// never see the XMPP ingestor as sender.
        /// </summary>
        private void HandleNotificationReceivedEvent(object sender, A91EventArgs e)
        {
            if (NotificationReceivedEvent != null)
            {
                NotificationReceivedEvent(this, e);
            }
        }

        private void HandleXmppConnectionStatusChanged(object sender, A91EventArgs e)
        {
            if (XmppConnectionStatusChangedEvent != null)
            {
                XmppConnectionStatusChangedEvent(sender, e);
            }
        }

        /// <summary>
        /// Raises AlertContextChangeEvent with only Alert set in the arguments. The alert is passed
        /// through as given, including null.
        /// </summary>
        public void SetAlertContext(Data.Interface.IAlert alert)
        {
            if (AlertContextChangeEvent != null)
            {
                AlertContextChangeEvent(this, new A91EventArgs { Alert = alert });
            }
        }

        /// <summary>
        /// Same pattern as SetAlertContext, but for AlertNotificationSelectedEvent.
        /// </summary>
        public void AlertNotificationSelected(Data.Interface.IAlert alert)
        {
            if (AlertNotificationSelectedEvent != null)
            {
                AlertNotificationSelectedEvent(this, new A91EventArgs { Alert = alert });
            }
        }

        /// <summary>
        /// The direction string is passed through unchanged in Value; no check is made on its
        /// content.
        /// </summary>
        public void UserIsZoomingMap(string direction)
        {
            if (UserZoomMapEvent != null)
            {
                UserZoomMapEvent(this, new A91EventArgs { Value = direction });
            }
        }

        public void UserIsPanningMap(string direction)
        {
            if (UserPanMapEvent != null)
            {
                UserPanMapEvent(this, new A91EventArgs { Value = direction });
            }
        }

        /// <summary>
        /// The chosen style travels in the MapStyle field of the arguments.
        /// </summary>
        public void ChangeMapType(CyvatiaMapStyle style)
        {
            if (MapTypeChangeEvent != null)
            {
                MapTypeChangeEvent(this, new A91EventArgs { MapStyle = style});
            }
        }

        /// <summary>
        /// The arguments carry no data; the event itself is the whole message.
        /// </summary>
        public void CreateNewLocation()
        {
            if (CreateNewLocationEvent != null)
            {
                CreateNewLocationEvent(this, new A91EventArgs {});
            }
        }

        public void RequestedToSendFeedback()
        {
            if (RequestToSendFeedback != null)
            {
                RequestToSendFeedback(this, new A91EventArgs());
            }
        }

        /// <summary>
        /// Mirrors the constructor one-for-one, including the two registrations of
        /// HandleAlertReceivedEvent. Subscribers to this class's own public events are not cleared
        /// here.
        /// </summary>
        public void Dispose()
        {
           if (_xmppIngestor != null)
            {
                _xmppIngestor.AlertReceivedEvent -= HandleAlertReceivedEvent;
                _xmppIngestor.PositionUpdateReceivedEvent -= HandlePositionUpdateReceivedEvent;
                _xmppIngestor.AlertResponseReceivedEvent -= HandleAlertResponseReceivedEvent;
                _xmppIngestor.DeviceAssignmentChangeEvent -= HandleDeviceAssignmentChangeEvent;
                _xmppIngestor.ChatMessageReceivedEvent -= HandleChatMessageReceivedEvent;
                _xmppIngestor.NotificationReceivedEvent -= HandleNotificationReceivedEvent;
           }
           if (_deviceSettingsModel != null)
            {
                _deviceSettingsModel.DebugModeChangedEvent -= HandleDebugModeChangedEvent;
                _deviceSettingsModel.MarkerSizeChangedEvent -= HandleMarkerSizeChangedEvent;
                _deviceSettingsModel.DefaultCoordinateChangedEvent -= HandleDefaultCoordinateChangedEvent;
                _deviceSettingsModel.AutomaticCallRoutingChangedEvent -= HandleAutomaticCallRoutingChangedEvent;
                _deviceSettingsModel.AVLReportingChangedEvent -= HandleAVLReportingChangedEvent;
                _deviceSettingsModel.MapRoutingModeChangedEvent -= HandleMapRoutingModeChangedEvent;
            }
            if (_positionModel != null)
            {
                _positionModel.PositionUpdateEvent -= HandleGpsPositionUpdateEvent;
                _positionModel.BearingUpdateEvent -= HandleBearingUpdateEvent;
            }
            if (_communicationModel != null)
            {
                _communicationModel.XmppConnectionStatusChanged -= HandleXmppConnectionStatusChanged;
            }
            if (_cyvatiaModel != null)
            {
                // Removes the second registration of HandleAlertReceivedEvent. The ingestor's
                // registration is removed separately above.
                _cyvatiaModel.AlertFromVolatileDataEvent -= HandleAlertReceivedEvent;
                _cyvatiaModel.ChatVisibilityFromVolatileDataEvent -= HandleUpdateChatEnabledEvent;
                _cyvatiaModel.DeviceFromDutyStatusEvent -= HandleDeviceDutyStatusChangeEvent;
            }
        }
    }
}
