/*
 * Finds a serial NMEA GPS receiver and raises each complete line it sends as an
 * NmeaSentenceReceived event, using static state shared by every caller. Reading
 * NmeaSentenceReceived, as += does, starts a 60 second check timer. While not connected, each tick
 * runs ConnectToGpsDevice on a new thread, which either probes every port and baud rate through
 * DiscoverPorts and DetectNmeaData or opens the configured port. Once a port opens, a one second
 * read timer runs PeriodicReadNMEA, which joins new serial text onto the unfinished line left by
 * the previous read. Setting Config stops both timers and closes the port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;
using GpsReceiver.Data;
using GpsReceiver.Util;

/// <summary>
/// This class will scan for ALL com ports and find the first valid NMEA GPS device.
/// </summary>
namespace GpsReceiver
{
    public class GpsAdapter
    {
        // All of the supported baud rates
        private static int[] _baudRates = new int[] { 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200, 230400 };
        /// <summary>
        /// ValidatePort rejects any rate not in _baudRates, and DiscoverPorts tries the rates in
        /// listed order, lowest first, keeping the first that yields a line.
        /// </summary>
        private static GpsConfig _config;
        private static SerialPort _serialPort;
        private static bool _connected = false;
        private static bool _currentlyConnecting = false;
        private static Timer _readTimer;
        private static AutoResetEvent _autoEvent;
        /// <summary>
        /// Text after the last line break of the previous read. It is prefixed to the next read so
        /// that a sentence split across reads is raised once, whole. It is reset to empty on each
        /// new connection.
        /// </summary>
        private static string _partialSentence = "";



        private static Timer _gpsConnectedTimer;
        private static AutoResetEvent _connectedAutoEvent;

        private static event EventHandler<NmeaEventArgs> _nmeaSentenceReceived;

        public static int[] BaudRates { get { return _baudRates; } }
        // Event handler for newly arrived NMEA sentences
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
            // Unlike the CradlePoint check, this starts whether or not a config is set. The first
            // tick fires at once, then every 60000 ms.
            if (_gpsConnectedTimer == null )
            {
                _connectedAutoEvent = new AutoResetEvent(false);
                _gpsConnectedTimer = new Timer(new TimerCallback(CheckConnectedGpsDevices), _connectedAutoEvent, 0, 60000);
            }
        }
        /// <summary>
        /// Clearing the timers and _connected lets the next subscription restart the check and
        /// reconnect with the new config.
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
            _serialPort?.Close();
            _connected = false;
        }

        /// <summary>
        /// Timer callback; an exception is printed and the next tick tries again.
        /// </summary>
        private static void CheckConnectedGpsDevices(Object stateInfo)
        {
            try
            {
                var autoEvent = (AutoResetEvent)stateInfo;
                if (!_connected)
                {
                    GpsLogger.WriteLine("GpsAdapter: Not connected to external GPS; checking to see if one is available.");
                    ConnectToGpsDevice();

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private static void ConnectToGpsDevice()
        {
            new Thread(() =>
           {
               if (!_connected)
               {                
                   _currentlyConnecting = true;
                   GpsPort gpsPort = new GpsPort();

                   // With no config, or with AutoScan on, every port is probed. Otherwise the
                   // configured ComPort and BaudRate are used as given, and ConfigurePort returns
                   // null if the rate is unsupported or the port will not open.
                   if (Config == null || Config.AutoScan)
                   {
                       GpsLogger.WriteLine("GpsAdapter: Scanning for external GPS devices...");
                       gpsPort = DiscoverNMEA();
                   }
                   else
                   {
                       gpsPort.BaudRate = Config.BaudRate;
                       gpsPort.PortName = Config.ComPort;
                       GpsLogger.WriteLine("GpsAdapter: Attempting to connect to GPS device on port " + gpsPort.PortName +"...");
                   }



                   // DiscoverNMEA returns null when no port passed DetectNmeaData. In that case,
                   // or when the port fails to open, _connected stays false and the next check
                   // tick tries again.
                   if (gpsPort != null)
                   {
                       _serialPort = ConfigurePort(gpsPort);

                       if (_serialPort != null)
                       {
                           _connected = true;
                           GpsLogger.WriteLine("GpsAdapter: CONNECTED TO EXTERNAL GPS { \"port\": " + gpsPort.PortName + ", \"baud_rate\": " + gpsPort.BaudRate + " }");

                           _partialSentence = "";
                           _autoEvent = new AutoResetEvent(false);
                           _readTimer = new Timer(new TimerCallback(PeriodicReadNMEA), _autoEvent, 0, 1000);
                       }
                   }

                   _currentlyConnecting = false;
                   if (!_connected)
                   {
                       GpsLogger.WriteLine("GpsAdapter: Failed to find an external GPS to connect to");
                   }
               }
           }).Start();
        }

        /// <summary>
        /// Read timer callback, run every 1000 ms while connected.
        /// </summary>
        private static void PeriodicReadNMEA(Object stateInfo)
        {
            try
            {
                var autoEvent = (AutoResetEvent)stateInfo;

                if (_connected && NmeaSentenceReceived != null)
                {
                    try
                    {

                        // ReadExisting returns whatever is buffered without waiting for a line
                        // ending, so the text can stop in the middle of a sentence.
                        string data = _partialSentence + _serialPort.ReadExisting();
                        if (!String.IsNullOrEmpty(data))
                        {

                            string[] lines = data.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                            // The last piece is held back as the new partial sentence. For
                            // example, where the newline is \r\n, a stored "$GPGGA,12" plus a read
                            // of "3456\r\n$GPRMC," splits into "$GPGGA,123456", which is raised,
                            // and "$GPRMC,", which waits. When the data ends with a newline, the
                            // held piece is empty.
                            _partialSentence = lines[lines.Length - 1];
                            for (int i = 0; i < lines.Length - 1; i++)
                            {
                                if (!String.IsNullOrEmpty(lines[i]))
                                {
                                    NmeaSentenceReceived("GpsAdapter", new NmeaEventArgs
                                    {
                                        Sentence = lines[i]
                                    });
                                }
                            }
                        }

                    }
                    catch (TimeoutException )
                    {
                     }
                    catch (Exception e)
                    {
                        // Any read error other than a timeout stops the read timer and closes the
                        // port. With _connected false, the 60 second check reconnects, and that
                        // also resets _partialSentence.
                        _connected = false;
                        _readTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                        _readTimer = null;
                        _serialPort?.Close();
                        Console.WriteLine(e.Message);
                        Console.WriteLine("Closing gps connection");
                    }
                }
                else
                {
                    _readTimer = null;

                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Returns the first port, in DiscoverPorts order, that DetectNmeaData confirms, or null
        /// when none does.
        /// </summary>
        private static GpsPort DiscoverNMEA()
        {
            GpsPort gpsPort = null;
            var ports = DiscoverPorts();

            foreach (var port in ports)
            {
                if (DetectNmeaData(port))
                {
                    gpsPort = port;
                    break;
                }
            }
            return gpsPort;
        }

        /// <summary>
        /// Opens the port at the baud rate DiscoverPorts found and reads up to 120 lines. With the
        /// 500 ms read timeout, a port that sends nothing takes about 120 × 0.5 s = 60 s to be
        /// rejected. Any opened port is closed in finally whether or not detection succeeds.
        /// </summary>
        private static bool DetectNmeaData(GpsPort gpsPort)
        {

            ValidatePort(gpsPort);


            bool success = false;


            SerialPort serialPort = ConfigurePort(gpsPort);


            // Matches a $ followed by the talker GP, GL or GN and the type GGA, GSA, GSV or RMC,
            // anywhere in the line. For example, "$GNRMC,..." passes and "$GPVTG,..." does not.
            var nmeaRegex = new Regex(@"\$(GP|GL|GN)((GGA)|(GSA)|(GSV)|(RMC))", RegexOptions.None);

            try
            {
                for (int i = 0; i < 120; i++)
                {
                    try
                    {
                        var fromPort = serialPort.ReadLine();
                        if (!String.IsNullOrEmpty(fromPort) && (nmeaRegex.Match(fromPort)).Success)
                        {
                            success = true;
                            break;
                        }
                    }
                    catch (TimeoutException e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                GpsLogger.WriteLine(e.Message);
                success = false;
            }
            finally
            {
                if (serialPort != null)
                {
                    serialPort.Close();
                }
            }

            return success;
        }
        /// <summary>
        /// Opens the port with 8 data bits, no parity, one stop bit and no handshake, with 500 ms
        /// read and write timeouts. Any failure, including ValidatePort rejecting the port, is
        /// logged and returned as null instead of an exception.
        /// </summary>
        private static SerialPort ConfigurePort(GpsPort gpsPort)
        {

            SerialPort serialPort = new SerialPort();
            serialPort.ReadTimeout = 500;
            serialPort.WriteTimeout = 500;

            try
            {
                ValidatePort(gpsPort);

                serialPort.Handshake = Handshake.None;
                serialPort.Parity = Parity.None;
                serialPort.DataBits = 8;
                serialPort.StopBits = StopBits.One;

                serialPort.PortName = gpsPort.PortName;
                serialPort.BaudRate = gpsPort.BaudRate;


                serialPort.Open();
            }
            catch (Exception e)
            {
                // If you can't control the port, eject
                GpsLogger.WriteLine("ConfigurePort " + gpsPort.PortName + " exception:" + e.Message);
                serialPort = null;
            }
            return serialPort;
        }
        /// <summary>
        /// Throws for a null port, an empty name, or a baud rate not in _baudRates. For example,
        /// 4000 gives an ArgumentOutOfRangeException that lists the supported rates.
        /// </summary>
        private static void ValidatePort(GpsPort gpsPort)
        {
            if (gpsPort == null)
            {
                throw new ArgumentNullException("gpsPort");
            }
            if (String.IsNullOrEmpty(gpsPort.PortName))
            {
                throw new ArgumentNullException("gpsPort.PortName");
            }

            if (!_baudRates.Contains(gpsPort.BaudRate))
            {
                throw new ArgumentOutOfRangeException("gpsPort.BaudRate", gpsPort.BaudRate + " does not exist in the supported baud rates (" + string.Join(",", _baudRates) + ")");
            }

        }





        /// <summary>
        /// Opens each port once at the first listed rate, then changes BaudRate in place and reads
        /// one line at each rate in turn. The first rate that returns a non-empty line is recorded
        /// for that port and the remaining rates are skipped. A rate that times out or throws is
        /// logged and the next one is tried. A silent port costs ten 500 ms timeouts and is left
        /// out of the result.
        /// </summary>
        private static List<GpsPort> DiscoverPorts()
        {
            GpsLogger.WriteLine("GpsAdapter: Attempting to discover ports");
            List<GpsPort> ports = new List<GpsPort>();
            var availablePortNames = SerialPort.GetPortNames();
            String portNames = "";
            foreach (var portName in availablePortNames)
            {
                portNames += portName + ",";
            }

            GpsLogger.WriteLine("GpsAdapter: Found ports " + portNames);
            foreach (var portName in availablePortNames)
            {
                try
                {
                    SerialPort serialPort = ConfigurePort(new GpsPort { PortName = portName, BaudRate = _baudRates[0] });
                    if (serialPort != null)
                    {
                        foreach (int baudRate in _baudRates)
                        {
                            GpsLogger.WriteLine("GpsAdapter: Testing " + portName + " at " + baudRate + " baud rate");
                            try
                            {

                                serialPort.BaudRate = baudRate;
                                var fromPort = serialPort.ReadLine();

                                if (!String.IsNullOrEmpty(fromPort))
                                {
                                    ports.Add(new GpsPort { PortName = portName, BaudRate = baudRate });
                                    GpsLogger.WriteLine("GpsAdapter: SUCCESS: " + portName + "@" + baudRate);
                                    break;
                                }
                            }
                            catch (Exception e)
                            {
                                GpsLogger.WriteLine(e.Message);
                            }
                        }

                    }
                    serialPort.Close();
                }
                catch (Exception e)
                {
                    GpsLogger.WriteLine(e.Message);
                }
            }
            return ports;
        }
    }
}
