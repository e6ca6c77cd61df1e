using GpsReceiver.Struct;
using System;

namespace GpsReceiver.Data.Nmea
{
    /// <summary>
    /// Fields of one GGA sentence, the NMEA fix data line.
    /// </summary>
    public class GGA : INmeaSentence
    {
        /// <summary>
        /// Satallite Fix time
        /// </summary>
        public DateTime FixTaken;

        /// <summary>
        /// Latitude
        /// </summary>
        public double Latitude;

        /// <summary>
        /// Longitude
        /// </summary>
        public double Longitude;

        /// <summary>
        /// Satallite Fix Quality i.e. Is 3D, SBAS, Realtime Kinematic, etc.
        /// </summary>
        public FixQuality Quality;

        /// <summary>
        /// Number of satallites used
        /// </summary>
        public int Satallites;

        /// <summary>
        /// HDOP Horizontal Dilution of Precision
        /// </summary>
        public double HorizontalDilution;

        public double Altitude;

        /// <summary>
        /// Separation between the geoid and the WGS84 ellipsoid, as GGA reports it.
        /// </summary>
        public double HeightOfGeoId;

        public int SecondsSinceLastDGPS;

        public int DgpsStationId;

        public string Checksum;

        public NmeaSentenceType SentenceType
        {
            // Each class returns its own fixed type, so callers can switch without probing.
            get { return NmeaSentenceType.GGA; }
        }
    }
}
