/*
 * Turns single NMEA 0183 text lines into GGA or GSA sentence objects. ParseSentence checks the
 * frame and the XOR checksum, splits the body on commas, picks the sentence type from the last
 * three letters of the first field, and fills the object through the small Parse helpers. The
 * helpers throw on malformed numbers, and the catch in ParseSentence turns any such throw into
 * null. Callers therefore get either a full object or null.
 */
using GpsReceiver.Struct;
using System;
using System.Globalization;
using System.Linq;

namespace GpsReceiver.Data.Nmea
{
    public static class NmeaParser
    {
        /// <summary>
        /// Parses one NMEA line ("$GPGGA,...*hh"); returns null for anything unknown, partial or with a bad checksum.
        /// </summary>
        public static INmeaSentence ParseSentence(string sentence)
        {
            try
            {
                if (sentence == null)
                    return null;
                var start = sentence.IndexOf('$');
                var star = sentence.LastIndexOf('*');
                // The line needs a '$', a '*' after it and at least two characters after that '*'
                // for the hex checksum; the last '*' in the line is the one used.
                if (start < 0 || star < start || sentence.Length < star + 3)
                    return null;
                var body = sentence.Substring(start + 1, star - start - 1);
                var checksum = sentence.Substring(star + 1, 2);
                // The checksum is the XOR of every character between '$' and '*'. For a body "AB"
                // it is 0x41 ^ 0x42 = 0x03, which must match the hex text "03". Non-hex checksum
                // text makes Convert throw, which ends in null.
                if (body.Aggregate(0, (sum, c) => sum ^ c) != Convert.ToInt32(checksum, 16))
                    return null;

                var fields = body.Split(',');
                if (fields[0].Length != 5)
                    return null;
                // Skipping the two-letter talker prefix lets GPGGA, GNGGA and other talkers all
                // reach the same case.
                switch (fields[0].Substring(2))
                {
                    case "GGA":
                        // Fewer than 15 fields means a partial sentence. Fields 10 and 12, the
                        // units after altitude and geoid height, are not read. An empty DGPS age
                        // gives 0, and a fractional one is truncated.
                        return fields.Length < 15 ? null : new GGA
                        {
                            FixTaken = ParseTime(fields[1]),
                            Latitude = ParseAngle(fields[2], fields[3], 2, "S"),
                            Longitude = ParseAngle(fields[4], fields[5], 3, "W"),
                            Quality = (FixQuality)ParseInt(fields[6]),
                            Satallites = ParseInt(fields[7]),
                            HorizontalDilution = ParseDouble(fields[8]),
                            Altitude = ParseDouble(fields[9]),
                            HeightOfGeoId = ParseDouble(fields[11]),
                            SecondsSinceLastDGPS = fields[13].Length == 0 ? 0 : (int)ParseDouble(fields[13]),
                            DgpsStationId = ParseInt(fields[14]),
                            Checksum = checksum
                        };
                    case "GSA":
                        // GSA is positional. Field 2 minus one becomes FixType, so 3 gives 2 and
                        // an empty field gives -1. Fields 3 to 14 are the twelve satellite slots,
                        // and only the non-empty ones are counted.
                        return fields.Length < 18 ? null : new GSA
                        {
                            AutoSelection = fields[1] == "A",
                            Fix = (FixType)(ParseInt(fields[2]) - 1),
                            SatallitesUsedForFix = fields.Skip(3).Take(12).Count(prn => prn.Length > 0),
                            DilutionOfPrecision = ParseDouble(fields[15]),
                            HorizontalDilution = ParseDouble(fields[16]),
                            VerticalDilution = ParseDouble(fields[17]),
                            Checksum = checksum
                        };
                    default:
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts ddmm.mmmm (latitude, 2 degree digits) or dddmm.mmmm (longitude, 3 degree
        /// digits) to signed decimal degrees. For example, "4807.038" with "S" gives -(48 +
        /// 7.038/60) = -48.1173.
        /// </summary>
        private static double ParseAngle(string value, string hemisphere, int degreeDigits, string negative)
        {
            // An empty or too-short field yields NaN instead of throwing.
            if (value.Length <= degreeDigits)
                return double.NaN;
            var degrees = int.Parse(value.Substring(0, degreeDigits), CultureInfo.InvariantCulture)
                + double.Parse(value.Substring(degreeDigits), CultureInfo.InvariantCulture) / 60;
            return hemisphere == negative ? -degrees : degrees;
        }

        private static DateTime ParseTime(string value)
        {
            // GGA carries only the time of day, so it is laid on the current UTC date. Fractional
            // seconds in hhmmss.ss are kept, and a field shorter than six characters gives
            // DateTime.MinValue.
            return value.Length < 6 ? DateTime.MinValue : DateTime.UtcNow.Date
                .AddHours(int.Parse(value.Substring(0, 2), CultureInfo.InvariantCulture))
                .AddMinutes(int.Parse(value.Substring(2, 2), CultureInfo.InvariantCulture))
                .AddSeconds(double.Parse(value.Substring(4), CultureInfo.InvariantCulture));
        }

        private static int ParseInt(string value)
        {
            // An empty field gives 0, unlike ParseDouble, which gives NaN; non-integer text
            // throws.
            return value.Length == 0 ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        private static double ParseDouble(string value)
        {
            return value.Length == 0 ? double.NaN : double.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
