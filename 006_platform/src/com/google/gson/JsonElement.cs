/*
 * Gives every JSON tree node type tests and checked casts, plus scalar getters that throw unless a
 * subclass overrides them. ToString prints any node by streaming it through a lenient JsonWriter.
 */
using System;
using System.Globalization;
using System.IO;
using com.google.gson.stream;

namespace com.google.gson
{
    /// <summary>
    /// A node of a JSON tree: an object, an array, a primitive or null. The scalar getters belong
    /// to the primitive (and to a one-element array); on any other node they are not supported.
    /// </summary>
    public abstract class JsonElement
    {
        public bool IsJsonArray() { return this is JsonArray; }
        public bool IsJsonObject() { return this is JsonObject; }
        public bool IsJsonPrimitive() { return this is JsonPrimitive; }
        public bool IsJsonNull() { return this is JsonNull; }

        public JsonObject GetAsJsonObject()
        {
            // A node of the wrong kind throws InvalidOperationException, and the message carries
            // the node's own JSON text from ToString.
            return this as JsonObject ?? throw new InvalidOperationException("Not a JSON Object: " + this);
        }

        public JsonArray GetAsJsonArray()
        {
            return this as JsonArray ?? throw new InvalidOperationException("Not a JSON Array: " + this);
        }

        public JsonPrimitive GetAsJsonPrimitive()
        {
            return this as JsonPrimitive ?? throw new InvalidOperationException("Not a JSON Primitive: " + this);
        }

        public JsonNull GetAsJsonNull()
        {
            return this as JsonNull ?? throw new InvalidOperationException("Not a JSON Null: " + this);
        }

        /// <summary>
        /// Each scalar getter throws NotSupportedException naming the runtime type, such as
        /// "JsonObject", unless a subclass overrides it.
        /// </summary>
        public virtual bool GetAsBoolean() { throw Unsupported(); }
        public virtual object GetAsNumber() { throw Unsupported(); }
        public virtual string GetAsString() { throw Unsupported(); }
        public virtual double GetAsDouble() { throw Unsupported(); }
        public virtual float GetAsFloat() { throw Unsupported(); }
        public virtual long GetAsLong() { throw Unsupported(); }
        public virtual int GetAsInt() { throw Unsupported(); }
        public virtual short GetAsShort() { throw Unsupported(); }
        public virtual byte GetAsByte() { throw Unsupported(); }

        private NotSupportedException Unsupported() { return new NotSupportedException(GetType().Name); }

        /// <summary>The element as compact JSON text, written leniently.</summary>
        public override string ToString()
        {
            StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
            JsonWriter writer = new JsonWriter(text);
            // Leniency lets the text hold NaN or infinite numbers and more than one top-level
            // value, both of which a strict writer refuses.
            writer.SetLenient(true);
            Streams.Write(this, writer);
            return text.ToString();
        }
    }
}
