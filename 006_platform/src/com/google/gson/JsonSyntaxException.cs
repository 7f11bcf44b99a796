/*
 * Marks malformed JSON text; the parser raises it for every syntax error it detects.
 */
using System;

namespace com.google.gson
{
    /// <summary>
    /// Raised when JSON text is malformed.
    /// </summary>
    public class JsonSyntaxException : JsonParseException
    {
        public JsonSyntaxException(string msg) : base(msg)
        {
        }

        public JsonSyntaxException(string msg, Exception cause) : base(msg, cause)
        {
        }

        /// <summary>
        /// Reuses the cause's message, so cause must be non-null.
        /// </summary>
        public JsonSyntaxException(Exception cause) : base(cause.Message, cause)
        {
        }
    }
}
