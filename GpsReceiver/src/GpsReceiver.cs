/*
 * Turns NMEA sentences from the serial and CradlePoint adapters into filtered positions raised
 * through GpsCoordinateChanged. Reading GpsCoordinateChanged, or calling SetGpsConfig, runs
 * ListenToGPS, which hands the config to both adapters and subscribes NmeaSentenceReceived to
 * them. Each valid GGA fix is added to a history of up to 100 fixes, and its distance from the
 * previous fix goes into a list of up to 3 distances. Both feed the accuracy estimate and the
 * Kalman filter before the event is raised. While the CradlePoint adapter is connected, sentences
 * from any other sender are dropped.
 */
using GpsReceiver.Data;
using GpsReceiver.Data.Nmea;
using GpsReceiver.Struct;
using GpsReceiver.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GpsReceiver
{
    public class GpsReceiver
    {
        private GpsConfig _gpsConfig;
        private event EventHandler<GpsReceiverEventArgs> _gpsCoordinateChanged;
        public EventHandler<GpsReceiverEventArgs> GpsCoordinateChanged
        {
            get
            {
                ListenToGPS();
                return _gpsCoordinateChanged;
            }
            set
            {
                _gpsCoordinateChanged = value;
            }
        }

        public EventHandler<GpsReceiverEventArgs> LogMessageEvent
        {
            get
            {
                return GpsLogger.LogMessageEvent;
            }
            set
            {
                GpsLogger.LogMessageEvent = value;
            }
        }

        private static GpsReceiver instance;
        private bool _listening = false;

        public bool GpsConnected { get { return GpsAdapter.GpsConnected || CradlePointAdapter.GpsConnected;  } }

        public GpsReceiver(GpsConfig config)
        {
            _gpsConfig = config;
        }

        /// <summary>
        /// Creates the shared instance on the first call only. A config passed on a later call is
        /// ignored, so SetGpsConfig is the way to change it.
        /// </summary>
        public static GpsReceiver GetInstance(GpsConfig config = null)
        {
            if (instance == null)
            {
                instance = new GpsReceiver(config);
            }

            return instance;
        }

        /// <summary>
        /// The -= lines detach this handler from both adapters before ListenToGPS subscribes it
        /// again, so it is not attached twice. Resetting _listening is what lets ListenToGPS run
        /// again.
        /// </summary>
        public void SetGpsConfig(GpsConfig config)
        {
            _gpsConfig = config;
            GpsAdapter.NmeaSentenceReceived -= NmeaSentenceReceived;
            CradlePointAdapter.NmeaSentenceReceived -= NmeaSentenceReceived;
            _listening = false;
            ListenToGPS();

        }

        /// <summary>
        /// The order matters. Each adapter's Config setter stops its timers and closes its
        /// connection, and the getter run by the following += then starts the connection check
        /// under the new config.
        /// </summary>
        private void ListenToGPS()
        {
            if (!_listening && _gpsConfig != null)
            {
                _listening = true;
                GpsAdapter.Config = _gpsConfig;
                GpsAdapter.NmeaSentenceReceived += NmeaSentenceReceived;

                CradlePointAdapter.Config = _gpsConfig;
                CradlePointAdapter.NmeaSentenceReceived += NmeaSentenceReceived;

            }
        }


        private List<GpsCoordinate> _coordinates = new List<GpsCoordinate>();
        private List<double> _movement = new List<double>();
        private KalmanFilter _kalmanFilter = new KalmanFilter(3);


        /// <summary>
        /// Averages the last three entries of _movement, or fewer if there are fewer, and returns 0
        /// when it is empty. For example, [10, 20, 30, 40] gives (40 + 30 + 20) / 3 = 30.
        /// </summary>
        private double ExpectedMovement()
        {
            List<double> values = new List<double>();

            if (_movement.Count() > 0)
            {
                values.Add(_movement[_movement.Count() - 1]);
            }
            if (_movement.Count() > 1)
            {
                values.Add(_movement[_movement.Count() - 2]);
            }
            if (_movement.Count() > 2)
            {
                values.Add(_movement[_movement.Count() - 3]);
            }
            var total = 0.0;
            foreach (var value in values)
            {
                total += value;
            }
            if (values.Count() > 0)
            {
                GpsLogger.WriteLine("Predicted average movement since last sample: " + total);

                return total / values.Count();
            }
            return 0;
        }
        private void NmeaSentenceReceived(object sender, NmeaEventArgs e)
        {
            var acceptSentence = true;
            // The adapters pass their name string as the sender, so this matches only events from
            // the CradlePoint adapter.
            if (!"CradlePointAdapter".Equals(sender) && CradlePointAdapter.GpsConnected)
            {
                GpsLogger.WriteLine("Rejecting GPS position data from " + (sender != null ? sender.ToString() : "another source ") +"since CradlePointAdapter has an active connection");
                acceptSentence = false;
            }
            // Reading GpsCoordinateChanged also runs ListenToGPS, which does nothing once
            // _listening is true.
            if (acceptSentence && GpsCoordinateChanged != null)
            {
                GpsLogger.WriteLine("RAW SENTENCE: " + e.Sentence);

                var sentence = NmeaParser.ParseSentence(e.Sentence);
                // A position is produced only from a GGA sentence whose fix quality is not Invalid
                // and whose latitude, longitude and satellite count are not NaN. Other sentence
                // types are ignored without logging.
                if (sentence is GGA && ((GGA)sentence).Quality != FixQuality.Invalid)
                {
                    if (!Double.IsNaN(((GGA)sentence).Latitude) && !Double.IsNaN(((GGA)sentence).Longitude) && !Double.IsNaN(((GGA)sentence).Satallites)) 
                    {
                        GpsCoordinate position = new GpsCoordinate
                        {
                            Latitude = ((GGA)sentence).Latitude,
                            Longitude = ((GGA)sentence).Longitude,
                            Satallites = ((GGA)sentence).Satallites,
                            Collected = DateTime.Now
                        };
                        // The distance to the previous fix is recorded before the new fix is
                        // appended, so the first fix adds no movement entry.
                        if (_coordinates.Count() > 0)
                        {
                            GpsCoordinate last = _coordinates[_coordinates.Count() - 1];
                            _movement.Add(AccuracyMath.Distance(position.Latitude, position.Longitude, last.Latitude, last.Longitude));
                        }
                        _coordinates.Add(position);
                        // Trimming from the front keeps the newest 100 fixes and the newest 3
                        // distances.
                        while (_coordinates.Count() > 100)
                        {
                            _coordinates.RemoveAt(0);
                        }
                        while (_movement.Count() > 3)
                        {
                            _movement.RemoveAt(0);
                        }
                        position.Accuracy = AccuracyMath.GetAccuracy(_coordinates, ((GGA)sentence).Satallites);


                        var expectedMovement = 0.0;

                        // Because _movement holds at most 3 entries, this is the mean of the last
                        // three distances, or fewer. For example, 5, 7 and 9 give 7. With no
                        // previous fix it stays 0.
                        if (_movement.Count() > 0)
                        {
                            foreach (var distance in _movement)
                            {
                                expectedMovement += distance;
                            }
                            expectedMovement = expectedMovement / _movement.Count();
                        }

                        var newPosition = _kalmanFilter.Process(position, expectedMovement);
                        GpsLogger.WriteLine("Adjusted Sample: {\t\"Latitude\": " + newPosition.Latitude +
                            "\n\t\t\t\"Longitude\": " + newPosition.Longitude +
                            "\n\t\t\t\"Satallites\": " + newPosition.Satallites +
                            "\n\t\t\t\"Calculated Accuracy: " + newPosition.Accuracy+
                            "\n\t\t\t\"Collected\": " + newPosition.Collected.ToShortDateString() + "  }");

                       
                        // The event carries only the filtered latitude, longitude and accuracy,
                        // and is raised with a null sender.
                        var ev = new GpsReceiverEventArgs()
                        {
                            Latitude = newPosition.Latitude,
                            Longitude = newPosition.Longitude
                            ,
                            Accuracy = newPosition.Accuracy
                        };
                        GpsCoordinateChanged(null, ev);

                    }
                    else
                    {
                        GpsLogger.WriteLine("Problem sentence: " + sentence.ToString() + " - (lat, lon, or sats was parsed as NaN" );
                    }
                }
            }
        }
    }
}
