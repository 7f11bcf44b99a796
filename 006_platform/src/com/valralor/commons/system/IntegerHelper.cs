/*
 * Parses strings as int through JavaNumbers.ParseInt and checks argument ranges.
 */
using java.lang;

namespace com.valralor.commons.system
{
    public sealed class IntegerHelper
    {
        public static bool IsInteger(string value)
        {
            return TryParse(value).HasValue;
        }

        public static int? TryParse(string value)
        {
            return TryParse(value, null);
        }

        /// <summary>
        /// Only a NumberFormatException turns into defaultValue; any other exception from the
        /// parser reaches the caller.
        /// </summary>
        public static int? TryParse(string value, int? defaultValue)
        {
            try
            {
                return JavaNumbers.ParseInt(value);
            }
            catch (NumberFormatException)
            {
                return defaultValue;
            }
        }

        public static void VerifyNonNegative(string name, int value)
        {
            if (value < 0)
            {
                throw new System.ArgumentException(string.Format("{0} can not be negative.", name));
            }
        }
    }
}
