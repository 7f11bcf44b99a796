using System;

namespace com.google.gson
{
    /// <summary>
    /// Raised when JSON text cannot be turned into a <see cref="JsonElement"/>.
    /// </summary>
    public class JsonParseException : Exception
    {
        /// <summary>
        /// Base of JsonSyntaxException, so one catch covers every parse failure.
        /// </summary>
        public JsonParseException(string msg) : base(msg)
        {
        }

        public JsonParseException(string msg, Exception cause) : base(msg, cause)
        {
        }
    }
}
