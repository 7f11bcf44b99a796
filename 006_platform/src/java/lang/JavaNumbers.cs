using System;
using System.Globalization;

namespace java.lang {

/// <summary>
/// Java's NumberFormatException.
/// </summary>
public class NumberFormatException : ArgumentException {
    public NumberFormatException(string message) : base(message) {
    }
    //JDK java.lang.NumberFormatException.forInputString
    public static NumberFormatException ForInputString(string s) => new NumberFormatException("For input string: \"" + s + "\"");
}

/// <summary>
/// Java Integer/Long/Double/Float/Short/Byte parse+format semantics: .NET's TryParse accepts more than Java does.
/// </summary>
public static class JavaNumbers {
    //Double.toString equivalent
    public static string DoubleToString(double d) => FloatingDecimal.ToJavaFormatString(d);

    //Float.toString equivalent
    public static string FloatToString(float f) => FloatingDecimal.ToJavaFormatString(f);

    //Integer.parseInt
    public static int ParseInt(string s) => (int)ParseLongChecked(s, int.MinValue, int.MaxValue);

    //Long.parseLong
    public static long ParseLong(string s) => ParseLongChecked(s, long.MinValue, long.MaxValue);

    //Short.parseShort
    public static short ParseShort(string s) => (short)ParseLongChecked(s, short.MinValue, short.MaxValue);

    /// <summary>Parses an unsigned byte (0..255)</summary>
    public static byte ParseByteUnsigned(string s) => (byte)ParseLongChecked(s, byte.MinValue, byte.MaxValue);

    //Byte.parseByte (signed, -128..127)
    public static sbyte ParseByte(string s) => (sbyte)ParseLongChecked(s, sbyte.MinValue, sbyte.MaxValue);

    /// <summary>
    /// min and max set the target type's range; the caller's cast is lossless after this check.
    /// </summary>
    private static long ParseLongChecked(string s, long min, long max) {
        if (s == null)
            throw new NumberFormatException("null");
        if (s.Length == 0)
            throw NumberFormatException.ForInputString(s);
        int i = 0;
        bool negative = false;
        if (s[0] == '-' || s[0] == '+') {
            negative = s[0] == '-';
            i = 1;
            // A lone sign has no digits and is rejected.
            if (s.Length == 1)//exactly one '+'/'-'
                throw NumberFormatException.ForInputString(s);
        }
        //accumulate as a decimal to avoid any overflow (cast back down only when the value is known to fit)
        decimal acc = 0;
        for (; i < s.Length; i++) {
            int d = s[i] - '0';
            // Only ASCII 0-9 count; spaces, underscores and other Unicode digits reject the whole
            // string.
            if (d < 0 || d > 9) throw NumberFormatException.ForInputString(s);
            acc = acc * 10 + d;
            // Stops early on long digit runs; max+1 is allowed so the negative minimum, e.g.
            // "-128" for a byte, still fits.
            if (acc > (decimal)max + 1)
                throw NumberFormatException.ForInputString(s);
        }
        if (negative) acc = -acc;
        if (acc < min || acc > max)
            throw NumberFormatException.ForInputString(s);
        return (long)acc;
    }

    //Double.parseDouble: trims, accepts a trailing f/F/d/D and the NaN/Infinity literals
    public static double ParseDouble(string s) {
        // Java throws NullPointerException on null here, not NumberFormatException.
        if (s == null) throw new NullReferenceException();
        string t = JString.Trim(s);
        // Strips one type suffix, so "1.5f" parses as 1.5; the "Infinity" check keeps "Infinity"
        // intact.
        if (t.Length > 0 && "fFdD".IndexOf(t[t.Length - 1]) >= 0 && !t.EndsWith("Infinity", StringComparison.Ordinal))
            t = t.Substring(0, t.Length - 1);
        switch (t) {
            case "NaN": case "+NaN": case "-NaN":
                return double.NaN;
            case "Infinity": case "+Infinity":
                return double.PositiveInfinity;
            case "-Infinity":
                return double.NegativeInfinity;
        }
        // Rejects embedded separators that .NET would otherwise tolerate; the exception shows the
        // untrimmed input.
        if (t.Length == 0 || t.IndexOfAny(new[] { ' ', ',', '\t' }) >= 0)
            throw NumberFormatException.ForInputString(s);
        double d;
        if (!double.TryParse(t, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out d))
            throw NumberFormatException.ForInputString(s);
        return d;
    }

    //Float.parseFloat - same parse path as double
    public static float ParseFloat(string s) => (float)ParseDouble(s);

    //Boolean.parseBoolean: only "true" ignoring case, anything else false
    public static bool ParseBoolean(string s) => s != null && String.Equals(s, "true", StringComparison.OrdinalIgnoreCase);

    //Integer.toHexString for negative ints (wrap to 32-bit)
    public static string ToHexString(int i) => ((uint)i).ToString("x", CultureInfo.InvariantCulture);
}

}
