/*
 * One-dimensional Kalman smoothing of position fixes, treating accuracy in meters as a standard
 * deviation. The first valid fix seeds the state. Each later fix grows the variance with elapsed
 * time and expected speed, moves the stored position toward the new one by gain K, and shrinks the
 * variance. Everything is kept in one stored GpsCoordinate, which is updated in place and
 * returned.
 */
using GpsReceiver.Data;
using System;

namespace GpsReceiver.Util
{
    public class KalmanFilter
    {
        private double qMetersPerSecond;
        private double minAccuracy = 1;
        /// <summary>
        /// A negative value marks an unseeded filter; the first valid Process call replaces it
        /// through SetState.
        /// </summary>
        private double variance = -1;
        private double timestampMilliseconds;
        private GpsCoordinate coordinate;

        public double Timestamp { get { return timestampMilliseconds; } }

        public GpsCoordinate Coordinate { get { return coordinate; } }

        public KalmanFilter(double qMetersPerSecond = 3)
        {
            this.qMetersPerSecond = qMetersPerSecond;
        }

        public void SetState(GpsCoordinate coordinateState)
        {
            // Keeps the passed instance itself, so later Process calls change the caller's object
            // and return that same object.
            this.coordinate = coordinateState;
            variance = Math.Pow(coordinate.Accuracy, 2);
            timestampMilliseconds = ToMillisecondTimestamp(coordinateState.Collected);
        }

        public GpsCoordinate Process(GpsCoordinate processCoordinate, double expectedMovement = 3)
        {
            // ratio of location to accuracy at this position is inversely related
            // more accurate locations get more weight for movement between from and to lat/longs

            if (!double.IsNaN(processCoordinate.Accuracy) && !double.IsNaN(processCoordinate.Latitude) && !double.IsNaN(processCoordinate.Longitude))
            {
                // Overwrites the constructor value on every valid call.
                this.qMetersPerSecond = expectedMovement;

                // Raises accuracy to at least 1 on the caller's object, which also keeps the gain
                // denominator above zero.
                if (processCoordinate.Accuracy < this.minAccuracy) 
                { 
                    processCoordinate.Accuracy = this.minAccuracy; 
                }

                if (this.variance < 0)
                {
                    this.SetState(processCoordinate);
                }
                else
                {
                    double timeElapsedMilliseconds = ToMillisecondTimestamp(processCoordinate.Collected) - this.timestampMilliseconds;
                    // A timestamp no later than the stored one leaves variance and time unchanged,
                    // but the update below still runs.
                    if (timeElapsedMilliseconds > 0)
                    {
                        this.variance = this.variance + timeElapsedMilliseconds * this.qMetersPerSecond * this.qMetersPerSecond / 1000;
                        this.timestampMilliseconds = ToMillisecondTimestamp(processCoordinate.Collected);
                    }
                    // Example: variance 25, 2000 ms elapsed and q 3 give 25 + 2000·9/1000 = 43;
                    // accuracy 5 then gives K = 43/68 ≈ 0.63, new variance ≈ 15.8 and accuracy ≈
                    // 4.0.
                    double K = this.variance / (this.variance + processCoordinate.Accuracy * processCoordinate.Accuracy);
                    if(!double.IsNaN(K))
                    {
                        double latitude = this.coordinate.Latitude + K * (processCoordinate.Latitude - this.coordinate.Latitude);
                        double longitude = this.coordinate.Longitude + K * (processCoordinate.Longitude - this.coordinate.Longitude);

                        if (!double.IsNaN(latitude) && !double.IsNaN(longitude))
                        {
                            this.coordinate.Latitude = latitude;
                            this.coordinate.Longitude = longitude;
                        }
                        else
                            GpsLogger.WriteLine("Aborting kalman filter process: latitude or longitude is not a number");

                        // The variance shrinks even when the blended position was rejected as NaN.
                        this.variance = (1 - K) * this.variance;
                        this.coordinate.Accuracy = Math.Sqrt(this.variance);
                    }
                    else
                        GpsLogger.WriteLine("Aborting kalman filter process: K is not a number");
                }
            }
            else
                GpsLogger.WriteLine("Aborting kalman filter process: lat, lon, or accuracy is not a number");

            return this.coordinate;
        }

        private double ToMillisecondTimestamp(DateTime datetime)
        {
            DateTime utcReference = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The subtraction ignores DateTimeKind; only differences between timestamps are used,
            // so a fixed offset cancels.
            return (datetime - utcReference).TotalMilliseconds;
        }
    }
}
