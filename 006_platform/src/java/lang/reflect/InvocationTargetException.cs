using System;

namespace java.lang.reflect {

/// <summary>
/// java.lang.reflect.InvocationTargetException - wraps the exception thrown by an invoked method, available via getTargetException()
/// </summary>
public class InvocationTargetException : Exception {
    /// <summary>
    /// Null message with the target as InnerException, like the Java one-argument constructor.
    /// </summary>
    public InvocationTargetException(Exception target) : base(null, target) { }

    /// <summary>
    /// Java's getMessage is null here, even though a cause is set.
    /// </summary>
    public override string Message => null;

    public Exception GetTargetException() => InnerException;
}
}
