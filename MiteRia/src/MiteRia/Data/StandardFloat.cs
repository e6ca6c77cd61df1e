/*
 * Float counterpart of the double wrapper: implicit conversions both ways, and en-US formatting so
 * output uses a period separator independent of the current culture.
 */
using System.Globalization;

namespace MiteRia.Data
{
    public class StandardFloat : Generic.CustomValueType<StandardFloat, float>
    {
        private StandardFloat(float value)
            : base(value)
        { }

        public static implicit operator StandardFloat(float value)
        { return new StandardFloat(value); }

        public static implicit operator float(StandardFloat custom)
        { return custom._value; }

        public override string ToString()
        { return _value.ToString(new CultureInfo(@"en-US")); }

        /// <summary>
        /// Format strings such as "F2" also use en-US, so 1.5f gives "1.50".
        /// </summary>
        public string ToString(string format)
        { return _value.ToString(format, new CultureInfo(@"en-US")); }

    }
}
