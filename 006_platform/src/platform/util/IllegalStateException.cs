/*
 * FastException subtype that carries only a message.
 */
namespace platform.util {
    public class IllegalStateException : FastException {
        public IllegalStateException(string message) : base(message) { }
    }
}
