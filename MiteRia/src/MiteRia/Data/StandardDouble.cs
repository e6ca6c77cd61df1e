/*
 * Wraps a double with implicit conversions both ways and formats it with the en-US culture, so the
 * decimal separator stays a period whatever the thread culture.
 */
using System.Globalization;

namespace MiteRia.Data
{
    public class StandardDouble : Generic.CustomValueType<StandardDouble, double>
    {
        private StandardDouble(double value)
            : base(value)
        { }

        public static implicit operator StandardDouble(double value)
        { return new StandardDouble(value); }

        /// <summary>
        /// A null wrapper throws NullReferenceException here.
        /// </summary>
        public static implicit operator double(StandardDouble custom)
        { return custom._value; }

        public override string ToString()
        { return _value.ToString(new CultureInfo(@"en-US")); }

        public string ToString(string format)
        { return _value.ToString(format, new CultureInfo(@"en-US")); }
    }
}
