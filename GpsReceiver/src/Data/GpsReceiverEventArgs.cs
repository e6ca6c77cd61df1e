/*
 * Event payload with a position, its accuracy and a text message; GpsLogger fills only Message.
 */
using System;

namespace GpsReceiver.Data
{
    public class GpsReceiverEventArgs : EventArgs
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Accuracy { get; set; }

        public string Message { get; set; }
    }
}
