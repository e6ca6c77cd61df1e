/*
 * NMEA sentence kinds, numbered from zero in declaration order: GGA, GSA, GSV, RMC.
 */
namespace GpsReceiver.Struct
{
    public enum NmeaSentenceType
    {
        GGA = 0,
        GSA,
        GSV,
        RMC
    }
}
