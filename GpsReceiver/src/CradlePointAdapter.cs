/*
 * Reads NMEA text from a CradlePoint device over TCP and raises each line as an
 * NmeaSentenceReceived event, using static state shared by every caller. Reading the
 * NmeaSentenceReceived property, which += does, starts a 30 second check timer when a config with
 * CradlePointEnabled is set. While not connected, each tick calls ConnectToGpsDevice. A successful
 * connect starts a one second read timer: PeriodicReadNMEA launches ReadGpsData to fill _queue
 * from the socket, then drains _queue into the event. Setting Config stops both timers and closes
 * the socket, so Config has to be set before subscribing.
 */
using GpsReceiver.Data;
using GpsReceiver.Util;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Util.TcpSocket;

namespace GpsReceiver
{
    public class CradlePointAdapter
    {
        /// <summary>
        /// Holds raw socket messages between ReadGpsData, which enqueues on a background task, and
        /// PeriodicReadNMEA, which dequeues on the timer thread, so the two threads share it.
        /// ReadGpsData replaces it with an empty queue after a read error, which drops anything not
        /// yet raised.
        /// </summary>
        private static ConcurrentQueue<string> _queue = new ConcurrentQueue<string>();
        private static TcpSocket _socket;
        private static bool _connected = false;
        /// <summary>
        /// Keeps one tick from starting a second read while a slow Receive loop from an earlier
        /// tick is still running.
        /// </summary>
        private static bool _currentlyReading = false;
        private static bool _currentlyConnecting = false;
        /// <summary>
        /// Period of the read timer in milliseconds; _connectedInterval is the period of the
        /// connection check.
        /// </summary>
        private static int _readInterval = 1000;

        private static int _connectedInterval = 30000;
        private static GpsConfig _config;

        private static Timer _readTimer;
        private static AutoResetEvent _autoEvent;


        private static Timer _gpsConnectedTimer;
        private static AutoResetEvent _connectedAutoEvent;

        private static event EventHandler<NmeaEventArgs> _nmeaSentenceReceived;

        /// <summary>
        /// Besides returning the handler, the getter calls ListenForGpsDevice. PeriodicReadNMEA
        /// reads this property on every tick to check for null, but after the first call that does
        /// nothing because the timer already exists.
        /// </summary>
        public static EventHandler<NmeaEventArgs> NmeaSentenceReceived
        {
            get
            {
                ListenForGpsDevice();
                return _nmeaSentenceReceived;
            }
            set
            {
                _nmeaSentenceReceived = value;
            }
        }

        public static bool GpsConnected { get { return _connected; } }

        public static GpsConfig Config
        {
            get
            {
                return _config;
            }
            set
            {
                StopListeningForGpsDevice();
                _config = value;

            }
        }

        private static void ListenForGpsDevice()
        {
            // Does nothing when the timer already exists, when no config is set, or when
            // CradlePointEnabled is false. The first tick fires at once (due time 0) and then
            // every _connectedInterval ms.
            if (_gpsConnectedTimer == null && _config != null && _config.CradlePointEnabled)
            {
                _connectedAutoEvent = new AutoResetEvent(false);
                _gpsConnectedTimer = new Timer(new TimerCallback(CheckConnectedGpsDevices), _connectedAutoEvent, 0, _connectedInterval);
            }
        }
        /// <summary>
        /// Nulling the timers lets the next ListenForGpsDevice and connect create fresh ones, and
        /// clearing _connected lets the next check reconnect.
        /// </summary>
        private static void StopListeningForGpsDevice()
        {
            if (_gpsConnectedTimer != null)
            {
                _gpsConnectedTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _gpsConnectedTimer = null;
            }
            if (_readTimer != null)
            {
                _readTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _readTimer = null;
            }
            _socket?.Close();
            _connected = false;
        }

        /// <summary>
        /// Timer callback that catches every exception, so a failure in one tick is only logged and
        /// the next tick tries again.
        /// </summary>
        private static void CheckConnectedGpsDevices(Object stateInfo)
        {
            try
            {
                var autoEvent = (AutoResetEvent)stateInfo;
                if (!_connected)
                {
                    GpsLogger.WriteLine("CradlePointAdapter: Not connected to CradlePoint; checking to see if one is available.");
                    ConnectToGpsDevice();

                }
            }
            catch (Exception e)
            {
                GpsLogger.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Runs the connect on its own thread so the timer callback returns without waiting on the
        /// network.
        /// </summary>
        private static void ConnectToGpsDevice()
        {
            new Thread(async () =>
            {
                if (!_connected || _socket == null || !_socket.IsConnected())
                {
                    _connected = true;
                    _socket = new TcpSocket();
                    _currentlyConnecting = true;

                    GpsLogger.WriteLine("CradlePointAdapter: Attempting to connect to CradlePoint device...");

                    if (_config != null)
                    {
                        // The port comes from a string setting. For example, "8080" parses to
                        // 8080, while null or "abc" skips the connect and logs an invalid
                        // configuration.
                        int port = -1;
                        //attempt to parse the port
                        if (_config.CradlePointPort != null && Int32.TryParse(_config.CradlePointPort, out port))
                        {
                            try
                            {
                                if (await _socket.Connect(_config.CradlePointURL, port))
                                {
                                    _connected = true;
                                    GpsLogger.WriteLine("CradlePointAdapter: CONNECTED TO CradlePoint { \"url:port\" " + _config.CradlePointURL + ":"+_config.CradlePointPort+" }");

                                    // The read timer's due time is 0, so the first read runs right
                                    // after connecting and then once per second.
                                    _autoEvent = new AutoResetEvent(false);
                                    _readTimer = new Timer(new TimerCallback(PeriodicReadNMEA), _autoEvent, 0, _readInterval);

                                }
                                else
                                {
                                    GpsLogger.WriteLine("CradlePointAdapter: Unable to connect.");
                                    _connected = false;
                                }
                            }
                            catch (Exception e)
                            {
                                GpsLogger.WriteLine(e.Message);
                                _connected = false;

                            }
                        }
                        else
                        {
                            GpsLogger.WriteLine("CradlePointAdapter: Invalid configuration.");
                            _connected = false;

                        }

                        _currentlyConnecting = false;

                        if (!_connected)
                        {
                            GpsLogger.WriteLine("CradlePointAdapter: Failed to find a CradlePoint device to connect to");
                        }
                    }

                }
            }).Start();
        }

        /// <summary>
        /// ReadGpsData starts its read on a separate task and returns at once. The loop below
        /// therefore drains messages queued by earlier reads, and data from this tick's read may be
        /// raised on a later tick.
        /// </summary>
        private static async void PeriodicReadNMEA(Object stateInfo)
        {
            try
            {
                var autoEvent = (AutoResetEvent)stateInfo;

                if (_connected && NmeaSentenceReceived != null)
                {
                    ReadGpsData();
                    try
                    {
                        while (_queue.Count() > 0)
                        {
                            string message;
                            if (_queue.TryDequeue(out message))
                            {
                                // Each message is split on Environment.NewLine by itself, and
                                // empty pieces are skipped. No remainder is carried between
                                // messages, so a sentence cut across two messages reaches
                                // listeners as two pieces. The sender is the string
                                // "CradlePointAdapter", which GpsReceiver compares against to give
                                // this source priority.
                                var data = message.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                                for (var i = 0; i < data.Length; i++)
                                {
                                    if (!String.IsNullOrEmpty(data[i]))
                                    {
                                        NmeaSentenceReceived("CradlePointAdapter", new NmeaEventArgs
                                        {
                                            Sentence = data[i]
                                        });
                                    }
                                }
                            }
                        }
                       
                    }
                    catch (Exception e)
                    {
                        _connected = false;
                        _readTimer = null;
                        GpsLogger.WriteLine(e.Message);
                        GpsLogger.WriteLine("Closing CradlePoint connection");
                    }
                }
                else
                {
                    _readTimer = null;
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Receives on a background task until Receive returns null or empty, enqueuing each
        /// non-empty message. It then re-reads IsConnected, so a dropped socket clears _connected
        /// and the next connection check reconnects.
        /// </summary>
        private static void ReadGpsData()
        {
            new Task(async () =>
            {
                if (!_currentlyReading)
                {
                    _currentlyReading = true;
                    try
                    {
                        if (_connected && _socket != null && _socket.IsConnected())
                        {
                            var message = await _socket.Receive();

                            while (!String.IsNullOrEmpty(message))
                            {
                                _queue.Enqueue(message);
                                message = await _socket.Receive();

                            }
                            _connected = _socket.IsConnected();
                            
                           
                        }
                      
                    }
                    catch (Exception e)
                    {
                        // After a read error the connection is marked lost and pending messages
                        // are discarded.
                        _connected = false;
                        _queue = new ConcurrentQueue<string>();
                        GpsLogger.WriteLine("Exception from CradlePointAdapter: " + e.Message);

                    }
                    _currentlyReading = false;
                }
            }).Start();

        }
    }
}
