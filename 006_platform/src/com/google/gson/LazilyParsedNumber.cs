using System.Globalization;
using java.lang;

namespace com.google.gson
{
    /// <summary>
    /// This class holds a number value as text that is converted to a double, long or int
    /// only when one of its value methods is called.
    /// </summary>
    public sealed class LazilyParsedNumber
    {
        private readonly string value;

        public LazilyParsedNumber(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// If the int and long parses reject the text, decimal takes it and truncates toward zero,
        /// e.g. "3.9" gives 3. Text decimal cannot parse throws FormatException or
        /// OverflowException to the caller.
        /// </summary>
        public int IntValue()
        {
            try
            {
                return JavaNumbers.ParseInt(value);
            }
            catch (NumberFormatException)
            {
                try
                {
                    return (int)JavaNumbers.ParseLong(value);
                }
                catch (NumberFormatException)
                {
                    return (int)(long)decimal.Truncate(decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
                }
            }
        }

        public long LongValue()
        {
            try
            {
                return JavaNumbers.ParseLong(value);
            }
            catch (NumberFormatException)
            {
                // Decimal parsing lets "1e3" and "2.5" be read as longs: 1000 and 2.
                return (long)decimal.Truncate(decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
        }

        public double DoubleValue()
        {
            return JavaNumbers.ParseDouble(value);
        }

        override public string ToString()
        {
            return value;
        }
    }
}
