using com.google.gson.stream;

namespace com.google.gson
{
    /// <summary>
    /// Singleton representing an explicit JSON <b>{@code null}</b>. Retrieve the
    /// instance with <see cref="JsonNull.INSTANCE"/>.
    /// </summary>
    public sealed class JsonNull : JsonElement
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly JsonNull INSTANCE = new JsonNull();

        private JsonNull()
        {
        }

        public override bool Equals(object obj)
        {
            // The constructor is private, so INSTANCE is the only JsonNull and every JsonNull
            // equals it.
            return obj is JsonNull;
        }

        public override int GetHashCode()
        {
            // Constant for the type, which agrees with Equals.
            return typeof(JsonNull).GetHashCode();
        }
    }
}
