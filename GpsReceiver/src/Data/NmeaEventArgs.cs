/*
 * Event payload that carries one NMEA sentence as raw text.
 */
using System;

namespace GpsReceiver.Data
{
    public class NmeaEventArgs : EventArgs
    {
        public string Sentence { get; set; }
    }
}
