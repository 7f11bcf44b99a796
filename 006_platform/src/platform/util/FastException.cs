/*
 * Unchecked exception type: a RuntimeException subclass with the four usual constructor forms
 * (none, message, cause, and message with cause).
 */
using System;

namespace platform.util {
    using RuntimeException = java.lang.RuntimeException;

    public class FastException : RuntimeException {
        public FastException() { }

        public FastException(string message) : base(message) { }

        public FastException(Exception cause) : base(cause) { }

        public FastException(string message, Exception cause) : base(message, cause) { }
    }
}
