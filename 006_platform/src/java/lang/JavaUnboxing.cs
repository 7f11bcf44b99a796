using System;

namespace java.lang {

/// <summary>
/// Java unboxing of a null wrapper throws NullPointerException, whereas .NET <c>Nullable&lt;T&gt;.Value</c>
/// throws InvalidOperationException.
/// </summary>
public static class JavaUnboxing {
    /// <summary>Unbox a nullable boxed value, throwing NullPointerException on null (Java unboxing semantics)</summary>
    public static T Unbox<T>(T? value) where T : struct {
        // A null wrapper throws Java's exception type rather than .NET's
        // InvalidOperationException.
        if (value == null)
            throw new NullPointerException();
        return value.Value;
    }
}
}
