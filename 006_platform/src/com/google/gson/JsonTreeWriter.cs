/*
 * Builds a JsonElement tree from writer calls. A stack holds the arrays and objects still open,
 * and Put attaches each new value to the innermost one, under the name set by Name when that is an
 * object. A value written with nothing open becomes the product. Get may be called only after
 * every container is closed.
 */
using System;
using System.Collections.Generic;
using com.google.gson.stream;

namespace com.google.gson
{
    /// <summary>
    /// A JsonWriter that builds a JsonElement tree instead of text; Get returns the finished tree.
    /// </summary>
    public sealed class JsonTreeWriter : JsonWriter
    {
        /// <summary>
        /// The open containers, outermost first; the last entry receives the next value.
        /// </summary>
        private readonly List<JsonElement> stack = new List<JsonElement>();
        /// <summary>
        /// Name set by Name and not yet used; Put consumes it with the next value.
        /// </summary>
        private string pendingName;
        /// <summary>
        /// The top-level value; it stays JsonNull when nothing was written.
        /// </summary>
        private JsonElement product = JsonNull.INSTANCE;

        /// <summary>The tree written, once every array and object is closed.</summary>
        public JsonElement Get()
        {
            if (stack.Count > 0) throw new InvalidOperationException("Expected one JSON element but was " + stack.Count + " open");
            return product;
        }

        private JsonElement Peek() { return stack[stack.Count - 1]; }

        /// <summary>
        /// A second top-level value simply overwrites product, so only the last one is kept.
        /// </summary>
        private void Put(JsonElement value)
        {
            // The name is cleared even when a null member is dropped, so the next Name call is
            // accepted.
            if (pendingName != null)
            {
                // A null member is dropped unless nulls are serialized.
                if (!value.IsJsonNull() || GetSerializeNulls()) ((JsonObject)Peek()).Add(pendingName, value);
                pendingName = null;
            }
            else if (stack.Count == 0) product = value;
            else if (Peek() is JsonArray array) array.Add(value);
            else throw new InvalidOperationException("A member of an object needs a name");
        }

        public override JsonWriter BeginArray()
        {
            JsonArray array = new JsonArray();
            // The array is attached to its parent before it is pushed, so the parent already holds
            // it while later values go into it.
            Put(array);
            stack.Add(array);
            return this;
        }

        public override JsonWriter EndArray()
        {
            // Ending while a name is still pending, or while an object is innermost, throws.
            if (stack.Count == 0 || pendingName != null || !(Peek() is JsonArray)) throw new InvalidOperationException("No array to end");
            stack.RemoveAt(stack.Count - 1);
            return this;
        }

        public override JsonWriter BeginObject()
        {
            JsonObject obj = new JsonObject();
            Put(obj);
            stack.Add(obj);
            return this;
        }

        public override JsonWriter EndObject()
        {
            if (stack.Count == 0 || pendingName != null || !(Peek() is JsonObject)) throw new InvalidOperationException("No object to end");
            stack.RemoveAt(stack.Count - 1);
            return this;
        }

        public override JsonWriter Name(string name)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (stack.Count == 0 || pendingName != null || !(Peek() is JsonObject)) throw new InvalidOperationException("Name outside an object");
            pendingName = name;
            return this;
        }

        public override JsonWriter Value(string value)
        {
            // A null string goes through NullValue, so as an object member it may be dropped.
            if (value == null) return NullValue();
            Put(new JsonPrimitive(value));
            return this;
        }

        public override JsonWriter Value(bool value)
        {
            Put(new JsonPrimitive(value));
            return this;
        }

        public override JsonWriter Value(long value)
        {
            Put(new JsonPrimitive((object)value));
            return this;
        }

        public override JsonWriter Value(double value)
        {
            return Value(new Number(value));
        }

        public override JsonWriter Value(Number value)
        {
            if (value == null || value.Value == null) return NullValue();
            // NaN and infinities are refused only when the writer is not lenient.
            if (!IsLenient() && value.Value is double d && (double.IsNaN(d) || double.IsInfinity(d)))
                throw new ArgumentException("JSON forbids NaN and infinities: " + value);
            Put(new JsonPrimitive(value.Value));
            return this;
        }

        public override JsonWriter NullValue()
        {
            Put(JsonNull.INSTANCE);
            return this;
        }

        /// <summary>
        /// Nothing is buffered, so there is nothing to flush.
        /// </summary>
        public override void Flush() { }

        public override void Close()
        {
            // Unlike the text writer, this allows a close with nothing written; only unclosed
            // containers fail.
            if (stack.Count > 0) throw new System.IO.IOException("Incomplete document");
        }
    }
}
