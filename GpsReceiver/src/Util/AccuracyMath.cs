/*
 * Estimates horizontal accuracy in meters from the spread of recent position samples. GetAccuracy
 * keeps samples from the last 20 seconds and turns each axis into meter offsets from its smallest
 * value. It then combines the two standard deviations as a root sum of squares and doubles the
 * result. Distance, a spherical great-circle formula, does the degree-to-meter conversion.
 */
using GpsReceiver.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GpsReceiver.Util
{
    public static class AccuracyMath
    {
        public static double GetAccuracy (List<GpsCoordinate> coordSample, int satallites)
        {
            // The window is measured against the local clock, so Collected must use the same time
            // base; older samples are dropped.
            List<GpsCoordinate> lastXCoord = coordSample.Where(x => x.Collected > DateTime.Now.Subtract(new TimeSpan(0, 0, 20))).ToList();

            double acc = 0.0;
            // Fewer than two recent samples have no spread, so 0.0 is returned.
            if (lastXCoord.Count > 1)
            {
                acc = TwiceRootOfMeanSquares(lastXCoord.Select(x => x.Latitude).ToList(), lastXCoord.Select(x => x.Longitude).ToList());
            }

            return acc;
        }

        public static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double theta = lon2 - lon1;
            double v = Math.Sin(ToRadians(lat1)) * Math.Sin(ToRadians(lat2)) + Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Cos(ToRadians(theta));

            // Rounding can push the cosine slightly past ±1, where Math.Acos returns NaN; clamping
            // keeps identical points at distance 0.
            if (v > 1)
                v = 1;
            else if (v < -1)
                v = -1;

            // Arc degrees times 60 give nautical miles, times 1.15078 give statute miles, times
            // 1609.34 give meters, so one degree of arc is about 111,120 m.
            return Math.Acos(v) * DegreesPerRadian() * 60 * 1.15078230828 * 1609.340; //Miles to meters
        }

        private static List<double> LatitudeToMeters(List<double> latitudeSamples)
        {
            List<double> meterSamples = new List<double>();

            // Starts above any valid latitude, so the first sample becomes the minimum and every
            // offset measured from it is non-negative.
            double closest = 1000.0;
            foreach (var lat in latitudeSamples)
            {
                if (lat < closest)
                    closest = lat;
            }
            foreach (var lat in latitudeSamples)
            {
                meterSamples.Add(Distance(closest, 0.0, lat, 0.0));
            }
            return meterSamples;
        }

        private static List<double> LongitudeToMeters(List<double> longitudeSamples, double latitude)
        {
            List<double> meterSamples = new List<double>();

            double closest = 1000.0;
            foreach (var lon in longitudeSamples)
            {
                if (lon < closest)
                    closest = lon;
            }
            foreach (var lon in longitudeSamples)
            {
                // Measures the longitude difference as a meridian arc, then scales it by
                // cos(latitude): 0.0001° at 60° gives about 11.1 m × 0.5 ≈ 5.6 m.
                meterSamples.Add(Distance(closest, 0.0, lon, 0.0) * Math.Cos(ToRadians(latitude)));
            }
            return meterSamples;
        }

        private static double TwiceRootOfMeanSquares(List<double> latitudeSamples, List<double> longitudeSamples)
        {
            return 2.0 * RootOfMeanSquares(latitudeSamples, longitudeSamples);
        }

        private static double RootOfMeanSquares(List<double> latitudeSamples, List<double> longitudeSamples)
        {
            double acc = 100000.0; //100km error

            // Converting latitude and longitude into meters before calculation
            double latitude = latitudeSamples.Mean();
            // The mean latitude has to be taken before this reassignment, because the list holds
            // meters afterwards; that mean sets the longitude scale.
            latitudeSamples = LatitudeToMeters(latitudeSamples);
            longitudeSamples = LongitudeToMeters(longitudeSamples, latitude);

            try
            {
                double latitudeStandardDeviation = latitudeSamples.StandardDeviation();
                double longitudeStandardDeviation = longitudeSamples.StandardDeviation();

                acc = Math.Sqrt(Math.Pow(latitudeStandardDeviation, 2) + Math.Pow(longitudeStandardDeviation, 2));

                //((latitude_sd^2)+(longitude_sd^2))^.5
            }
            catch
            {
                acc = 100000.0; //100km error
            }

            return acc;
        }

        private static double ToRadians(double val)
        {
            return (Math.PI / 180) * val;
        }

        private static double DegreesPerRadian()
        {
            return 180.0 / Math.PI;
        }
    }

}
