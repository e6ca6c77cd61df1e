/*
 * Mutable position sample; the accuracy math reads its fields and the Kalman filter updates them
 * in place.
 */
using System;

namespace GpsReceiver.Data
{
    public class GpsCoordinate
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Accuracy { get; set; }

        public int Satallites { get; set; }

        public DateTime Collected { get; set; }
    }
}
