/*
 * Summary statistics over lists of doubles, which AccuracyMath applies to samples already
 * converted to meters. Each statistic has a whole-list overload, which returns 0.0 for an empty
 * list, and a range overload over the half-open span [start, end).
 */
using System;
using System.Collections.Generic;

namespace GpsReceiver.Util
{
    public static class AccuracyExtensions
    {
        public static double Mean(this List<double> values)
        {
            return values.Count == 0 ? 0.0 : values.Mean(0, values.Count);
        }

        public static double Mean(this IList<double> values, int start, int end)
        {
            double s = 0.0;

            for (int i = start; i < end; i++)
            {
                s += values[i];
            }

            return s / (end - start);
        }

        public static double StandardDeviation(this List<double> values)
        {
            return (values.Count == 0) ? 0.0 : values.StandardDeviation(0, values.Count);
        }

        public static double StandardDeviation(this List<double> values, int start, int end)
        {
            double mean = values.Mean(start, end);
            double variance = 0.0;
            for (int i = start; i < end; i++)
            {
                variance += Math.Pow((values[i] - mean), 2);
            }

            // Population form, dividing by the count rather than count minus one: for [2, 4] the
            // mean is 3, the variance 1 and the deviation 1.
            variance /= (end - start);
            return Math.Sqrt((variance)); // standard deviation is the square root of variance
        }
    }
}
