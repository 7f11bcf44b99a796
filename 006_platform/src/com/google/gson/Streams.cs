/*
 * Writes a JsonElement tree to a JsonWriter by recursive descent. Null and JsonNull become a JSON
 * null, and each primitive is written according to its kind. Arrays and objects are bracketed,
 * with their children written in iteration order.
 */
using System;
using com.google.gson.stream;
using java.lang;

namespace com.google.gson
{
    public static class Streams
    {
        /// <summary>
        /// Writes the JSON element to the writer, recursively.
        /// </summary>
        public static void Write(JsonElement value, JsonWriter @out)
        {
            if (value == null || value is JsonNull)
            {
                @out.NullValue();
            }
            else if (value as JsonPrimitive is JsonPrimitive primitive)
            {
                if (primitive.IsNumber())
                {
                    // The raw stored value is handed over, so a parsed number keeps its original
                    // text.
                    @out.Value(new JsonWriter.Number(primitive.Value));
                }
                else if (primitive.IsBoolean())
                {
                    @out.Value(primitive.GetAsBoolean());
                }
                else
                {
                    @out.Value(primitive.GetAsString());
                }
            }
            else if (value as JsonArray is JsonArray array)
            {
                @out.BeginArray();
                foreach (JsonElement e in array)
                {
                    Write(e, @out);
                }
                @out.EndArray();
            }
            else if (value as JsonObject is JsonObject obj)
            {
                @out.BeginObject();
                // Members are written in the order EntrySet yields them.
                foreach (var e in obj.EntrySet())
                {
                    @out.Name(e.Key);
                    Write(e.Value, @out);
                }
                @out.EndObject();
            }
            else
            {
                // Any other JsonElement subtype is rejected.
                throw new ArgumentException("Couldn't write " + value.GetType());
            }
        }
    }
}
