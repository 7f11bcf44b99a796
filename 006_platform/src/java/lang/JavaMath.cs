using System;

namespace java.lang {

/// <summary>java.lang.Math semantics whose boundary cases differ between .NET and Java.</summary>
public static class JavaMath {

    /// <summary>java.lang.Math.signum: the sign of <paramref name="d"/>; NaN or zero (either sign) is returned unchanged.</summary>
    public static double Signum(double d) => d > 0 ? 1 : (d < 0 ? -1 : d);

    //java.lang.Math.round(d): Math.floor(d + 0.5), saturating to the long range
    public static long Round(double a) {
        // Adding 0.5 to this value rounds up to 1.0 in double arithmetic, so floor would give 1.
        if (double.IsNaN(a) || a == 0.49999999999999994)//the largest double below 0.5 rounds to 0 in Java
            return 0;
        return D2L(Math.Floor(a + 0.5));
    }

    //java.lang.Math.round(f): Math.floor(f + 0.5f), saturating to the int range
    public static int Round(float a) {
        if (float.IsNaN(a) || a == 0.49999997f)//the largest float below 0.5 rounds to 0 in Java
            return 0;
        // The float sum keeps the float addition rounding Java uses before flooring.
        return D2I(Math.Floor((float)(a + 0.5f)));
    }

    /// <summary>JVM saturating double->int conversion</summary>
    public static int D2I(double d) {
        if (double.IsNaN(d))
            return 0;
        // Values at or beyond the bounds saturate instead of being .NET's unspecified overflow
        // result.
        if (d >= 2147483647.0)
            return int.MaxValue;
        if (d <= -2147483648.0)
            return int.MinValue;
        return (int)d;
    }

    //JVM saturating double->long conversion
    public static long D2L(double d) {
        if (double.IsNaN(d))
            return 0;
        // This literal is 2^63; any double at or past it saturates.
        if (d >=  9.223372036854776e18) return long.MaxValue;
        if (d <= -9.223372036854776e18) return long.MinValue;
        return (long)d;
    }

    /// <summary>java.lang.Math.random()</summary>
    public static double Random() => JavaRandoms.MathRandom();
}

}
