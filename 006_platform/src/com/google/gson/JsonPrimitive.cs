using System;
using System.Globalization;
using java.lang;

namespace com.google.gson
{
    /// <summary>
    /// A primitive (string, number, boolean) <see cref="JsonElement"/>.
    /// </summary>
    public sealed class JsonPrimitive : JsonElement
    {
        private readonly object value;

        public JsonPrimitive(bool value)
        {
            this.value = value;
        }

        public JsonPrimitive(string value)
        {
            this.value = value ?? throw new ArgumentNullException("value");
        }

        public JsonPrimitive(char value)
        {
            // A char is stored as a one-character string, so IsString reports true for it.
            this.value = value.ToString();
        }

        public JsonPrimitive(object number)
        {
            // Null fails this test too, so OfNumber(null) throws ArgumentException. So does a bool
            // or string that arrives typed as object.
            if (!IsNumberType(number))
            {
                throw new ArgumentException("Not a number: " + number);
            }
            this.value = number;
        }

        public static JsonPrimitive OfNumber(object number)
        {
            return new JsonPrimitive(number);
        }

        internal static bool IsNumberType(object o)
        {
            // Decimal and the unsigned types count as numbers; char and bool do not.
            return o is int || o is long || o is short || o is byte || o is sbyte
                   || o is float || o is double || o is decimal || o is uint
                   || o is ulong || o is ushort || o is LazilyParsedNumber;
        }

        public bool IsBoolean()
        {
            return value is bool;
        }

        public bool IsNumber()
        {
            return IsNumberType(value);
        }

        public bool IsString()
        {
            return value is string;
        }

        /// <summary>
        /// The primitive's underlying value, which is a bool, a number, or a string.
        /// </summary>
        public System.Object Value
        {
            get
            {
                return value;
            }
        }

        public override bool GetAsBoolean()
        {
            object b = value;
            // A non-bool value is converted through its text form; for example, the number 1 is
            // passed as "1".
            return b is bool ? (bool)b : JavaNumbers.ParseBoolean(GetAsString());
        }

        public override object GetAsNumber()
        {
            string s = value as string;
            // A string is wrapped without checking. Bad text fails only when a value method runs.
            // Any other value, including a bool, is returned as stored.
            return s != null ? new LazilyParsedNumber(s) : value;
        }

        public override string GetAsString()
        {
            string s = value as string;
            if (s != null)
            {
                return s;
            }
            object b = value;
            return b is bool ? ((bool)b ? "true" : "false") : NumberToString(value);
        }

        internal static string NumberToString(object n)
        {
            switch (n)
            {
                case float f:
                    return JavaNumbers.FloatToString(f);
                case double d:
                    return JavaNumbers.DoubleToString(d);
                case LazilyParsedNumber lpn:
                    // Parsed numbers print exactly their source text, so 1.50 stays "1.50".
                    return lpn.ToString();
                case IFormattable fmt:
                    // The invariant culture keeps '.' as the decimal separator whatever the thread
                    // culture, so 1.5m gives "1.5".
                    return fmt.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return n.ToString();
            }
        }

        public override double GetAsDouble()
        {
            return value as string != null ? JavaNumbers.ParseDouble((string)value) : ToDouble(value);
        }

        public override float GetAsFloat()
        {
            return value as string != null ? JavaNumbers.ParseFloat((string)value) : (float)ToDouble(value);
        }

        public override long GetAsLong()
        {
            return value as string != null ? JavaNumbers.ParseLong((string)value) : ToLong(value);
        }

        public override int GetAsInt()
        {
            // Narrower integer results are casts of the long from ToLong.
            return value as string != null ? JavaNumbers.ParseInt((string)value) : (int)ToLong(value);
        }

        public override short GetAsShort()
        {
            return value as string != null ? JavaNumbers.ParseShort((string)value) : (short)ToLong(value);
        }

        public override byte GetAsByte()
        {
            return value as string != null ? (byte)JavaNumbers.ParseByte((string)value) : (byte)ToLong(value);
        }

        internal static double ToDouble(object n)
        {
            return n is LazilyParsedNumber ? ((LazilyParsedNumber)n).DoubleValue() : Convert.ToDouble(n, CultureInfo.InvariantCulture);
        }

        internal static long ToLong(object n)
        {
            if (n is LazilyParsedNumber)
            {
                return ((LazilyParsedNumber)n).LongValue();
            }
            if (n is float)
            {
                return JavaMath.D2L((float)n);
            }
            if (n is double)
            {
                return JavaMath.D2L((double)n);
            }
            if (n is decimal)
            {
                // Truncation goes toward zero, so 2.9m gives 2 and -2.9m gives -2. A decimal
                // outside the long range makes the cast throw OverflowException.
                return (long)decimal.Truncate((decimal)n);
            }
            // Covers the remaining integer types; a ulong above long.MaxValue throws
            // OverflowException.
            return Convert.ToInt64(n, CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is JsonPrimitive))
            {
                return false;
            }
            JsonPrimitive that = (JsonPrimitive)obj;
            if (value == null)
            {
                return that.value == null;
            }
            // Numbers of different types still match by value; int 1 and double 1.0 are equal
            // through the double comparison.
            if (IsNumber() && that.IsNumber())
            {
                return GetAsString() == that.GetAsString() || ToDouble(value) == ToDouble(that.value);
            }
            // Values of different kinds never match here, such as string "1" against number 1, or
            // bool true against "true".
            return value.Equals(that.value);
        }

        public override int GetHashCode()
        {
            if (IsNumber())
            {
                // Hashed at float precision: Equals also matches a float with a double of the
                // same text (0.1f and 0.1), whose double values differ.
                float f = (float)ToDouble(value);
                // 0 and -0.0 compare equal in Equals, so every zero is given hash 0.
                return f == 0 ? 0 : f.GetHashCode();
            }
            // Strings and bools hash by their text, so true and "true" collide without being
            // equal.
            return GetAsString().GetHashCode();
        }
    }
}
