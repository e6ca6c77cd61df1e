/*
 * Keeps a TCP connection to an AVL reporting endpoint open while reporting is enabled in device
 * settings, and forwards each device position update over it. Settings are read from the device
 * settings model at construction and read again on each AVL reporting change notification. A
 * change of enablement, address or port while enabled starts a fresh connection, and disabling
 * closes the socket. A one-second timer, started at once, calls StartReportingPositions whenever
 * reporting is enabled but no socket is connected. The _isConnecting flag keeps the timer and the
 * settings handler from starting overlapping attempts.
 */
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using System.Threading.Tasks;
using Util.Ioc;
using System;
using Util.Logger;
using System.Threading;
using Util.TcpSocket;
using MiteRia.Data;

namespace MiteRia.Model
{
    public class AVLReportingModel : IAVLReportingModel
    {

        /// <summary>
        /// Both are set once in the constructor: the notification center raises the two events
        /// handled here, and the settings model supplies address, port and the enabled flag.
        /// </summary>
        private INotificationCenter _notificationCenter;
        private IDeviceSettingsModel _deviceSettingsModel;

        /// <summary>
        /// Null until the first connection attempt, then replaced by a new container instance on
        /// every attempt, so every user checks it for null first.
        /// </summary>
        private ITcpSocket _tcpSocket;

        /// <summary>
        /// Last applied settings, which HandleAVLReportingChangedEvent compares against freshly
        /// read ones to decide whether to reconnect.
        /// </summary>
        private string _address;
        private int _port;
        private bool _enabled;
        /// <summary>
        /// True only while StartReportingPositions is closing, replacing and connecting the socket;
        /// it is cleared on both success and exception so later attempts are not blocked.
        /// </summary>
        private bool _isConnecting = false;

        private Timer _maintainConnectionTimer;
        private AutoResetEvent _maintainConnectionResetEvent;

        public AVLReportingModel(INotificationCenter notificationCenter, IDeviceSettingsModel deviceSettingsModel)
        {
            _notificationCenter = notificationCenter;
            _deviceSettingsModel = deviceSettingsModel;
            _notificationCenter.AVLReportingChangedEvent += HandleAVLReportingChangedEvent;
            _notificationCenter.PositionUpdateReceivedEvent += HandlePositionUpdateReceivedEvent;

            _address = _deviceSettingsModel.SelectAvlReportingAddress();
            _port = _deviceSettingsModel.SelectAvlReportingPort();
            _enabled = _deviceSettingsModel.SelectAvlReportingEnabled();

            if (_maintainConnectionTimer == null)
            {
                _maintainConnectionResetEvent = new AutoResetEvent(false);
                // A due time of 0 runs the first check immediately on a thread-pool thread, so
                // when reporting is enabled a connection attempt begins right after construction
                // and then at most once per second.
                _maintainConnectionTimer = new Timer(MaintainConnection, _maintainConnectionResetEvent, 0, 1000);
            }
        }

        /// <summary>
        /// The task from StartReportingPositions is not awaited, so the callback returns while a
        /// connect may still be pending; ticks during that time fall through its _isConnecting
        /// check.
        /// </summary>
        private void MaintainConnection(object stateInfo)
        {
            if (_enabled)
            {
                if (_tcpSocket == null || !_tcpSocket.IsConnected())
                {
                    A91Logger.WriteLine("AVL Reporting is enabled, but there is no active connection.", LogMessageOrigin.CORE);
                    A91Logger.WriteLine("AVL Reporting connection may have broken. Attempting reconnect...", LogMessageOrigin.CORE);
                    StartReportingPositions();
                }
            }

        }

        /// <summary>
        /// Sends one line per membership of the device, with coordinates formatted by "n6" to six
        /// decimals (45.1234567 becomes 45.123457). A device in two agencies yields two lines
        /// differing only in the agency fields; updates arriving while disconnected are dropped.
        /// </summary>
        private void HandlePositionUpdateReceivedEvent(object sender, A91EventArgs e)
        {
            if (_tcpSocket != null && _tcpSocket.IsConnected())
                foreach (var membership in e.Device.Memberships)
                    _tcpSocket.Send(
                        "$IXTAREN," +
                        "position," +
                        e.Device.Id + "," +
                        membership.Agency + "," +
                        membership.AgencyDeviceName + "," +
                        e.Device.Coordinate.Latitude.ToString("n6") + "," +
                        e.Device.Coordinate.Longitude.ToString("n6"));
        }

        /// <summary>
        /// Called when AVL Reporting has changed, starts/stop AVL Reporting and updates settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleAVLReportingChangedEvent(object sender, A91EventArgs e)
        {
            var address = _deviceSettingsModel.SelectAvlReportingAddress();
            var port = _deviceSettingsModel.SelectAvlReportingPort();
            var enabled = _deviceSettingsModel.SelectAvlReportingEnabled();

            if (enabled)
            {
                // A repeated notification with identical settings leaves a live connection alone,
                // whereas a port change from 5000 to 5001 reconnects.
                if (enabled != _enabled || !address.Equals(_address) || port != _port)
                {
                    A91Logger.WriteLine("AVL Reporting settings have changed. Updating...", LogMessageOrigin.CORE);
                    // The fields must be updated before the call, because StartReportingPositions
                    // reads _address, _port and _enabled to connect.
                    _address = address;
                    _port = port;
                    _enabled = enabled;
                    StartReportingPositions();
                }
            }
            else
            {
                // Once _enabled becomes false below, the timer stops trying to reconnect the
                // closed socket.
                A91Logger.WriteLine("AVL Reporting disabled. Stopping all communication...", LogMessageOrigin.CORE);
                if (_tcpSocket != null)
                    _tcpSocket.Close();
            }

            // Stored in every branch so the next notification compares against the latest values.
            _address = address;
            _port = port;
            _enabled = enabled;
        }

        /// <summary>
        /// When an attempt is already running, the call returns without doing anything. Otherwise
        /// the old socket is closed and dropped before a new one is resolved, so even a failed
        /// connect leaves an unconnected socket that the timer sees through IsConnected.
        /// </summary>
        public async Task StartReportingPositions()
        {
            if (!_isConnecting)
            {
                A91Logger.WriteLine("AVL Reporting not connected.", LogMessageOrigin.CORE);
                _isConnecting = true;
                try
                {
                    #region create new TCP Socket

                    if (_tcpSocket != null)
                    {
                        _tcpSocket.Close();
                        _tcpSocket = null;
                    }

                    _tcpSocket = Ioc.Container.GetInstance<ITcpSocket>();

                    #endregion

                    // Connect runs only while enabled; if reporting was disabled before this
                    // point, the new socket stays unconnected.
                    var connected = _enabled;
                    if (connected)
                        connected = await _tcpSocket.Connect(_address, _port);

                    if (connected)
                        A91Logger.WriteLine("Successfully connected to AVL Reporting TCP Socket", LogMessageOrigin.CORE);

                    _isConnecting = false;
                }
                catch (Exception e)
                {
                    // Errors from closing, resolving or connecting are logged and the flag is
                    // cleared so the next timer tick can retry.
                    A91Logger.WriteLine("Error starting AVL reporting: " + e.Message, LogMessageOrigin.CORE);
                    _isConnecting = false;
                }
            }
        }

    }
}
