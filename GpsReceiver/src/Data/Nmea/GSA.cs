using GpsReceiver.Struct;

namespace GpsReceiver.Data.Nmea
{
    /// <summary>
    /// Fields of one GSA sentence: fix mode, satellite count and dilution values.
    /// </summary>
    public class GSA : INmeaSentence
    {
        /// <summary>
        /// Should the GPS automatically select 2D or 3D fix?
        /// </summary>
        public bool AutoSelection;

        /// <summary>
        /// Does the GPS have a 2D or 3D fix?
        /// </summary>
        public FixType Fix;

        /// <summary>
        /// Number of satallites used for fix
        /// </summary>
        public int SatallitesUsedForFix;

        /// <summary>
        /// PDOP Position Dilution of Precision
        /// </summary>
        public double DilutionOfPrecision;

        /// <summary>
        /// HDOP Horizontal Dilution of Precision
        /// </summary>
        public double HorizontalDilution;

        /// <summary>
        /// VDOP Vertical Dilution of Precision
        /// </summary>
        public double VerticalDilution;

        /// <summary>
        /// Checksum
        /// </summary>
        public string Checksum;

        /// <summary>
        /// Constant per class; a GSA instance always reports GSA here.
        /// </summary>
        public NmeaSentenceType SentenceType
        {
            get { return NmeaSentenceType.GSA; }
        }
    }
}
