/*
 * Contract that lets each parsed NMEA sentence report its own sentence type.
 */
using GpsReceiver.Struct;

namespace GpsReceiver.Data.Nmea
{
    public interface INmeaSentence
    {
        NmeaSentenceType SentenceType { get; }
    }
}
