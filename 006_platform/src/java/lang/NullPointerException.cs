using System;

namespace java.lang {

/// <summary>
/// Java's NullPointerException, catchable as a .NET <see cref="NullReferenceException"/>.
/// </summary>
public class NullPointerException : NullReferenceException {
    private readonly string message;

    /// <summary>An exception without a message (<see cref="Message"/> is null, as in Java)</summary>
    public NullPointerException() { }

    /// <summary>An exception with the given message</summary>
    public NullPointerException(string message) : base(message) {
        this.message = message;
    }

    /// <summary>The message passed at construction, or null</summary>
    public override string Message => message;
}
}
