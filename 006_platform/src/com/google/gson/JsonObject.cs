using System.Collections.Generic;
using java.util;

namespace com.google.gson
{
    /// <summary>
    /// A JSON object: named members in the order they were first added. Adding a name again
    /// replaces its value in place.
    /// </summary>
    public sealed class JsonObject : JsonElement
    {
        private readonly JavaLinkedHashMap<string, JsonElement> members = new JavaLinkedHashMap<string, JsonElement>();

        /// <summary>A null value is stored as JsonNull.</summary>
        public void Add(string property, JsonElement value)
        {
            members.Put(property, value ?? JsonNull.INSTANCE);
        }

        public JsonElement Remove(string property)
        {
            return members.RemoveKey(property);
        }

        public void AddProperty(string property, string value)
        {
            Add(property, value == null ? (JsonElement)JsonNull.INSTANCE : new JsonPrimitive(value));
        }

        public void AddProperty(string property, bool value)
        {
            Add(property, new JsonPrimitive(value));
        }

        public void AddProperty(string property, char value)
        {
            Add(property, new JsonPrimitive(value));
        }

        /// <summary>A number (boxed, so a null number is JsonNull); a boxed bool or string is taken as such.</summary>
        public void AddProperty(string property, object value)
        {
            Add(property, value == null ? JsonNull.INSTANCE
                : value is bool ? new JsonPrimitive((bool)value)
                : value is string ? new JsonPrimitive((string)value)
                : (JsonElement)new JsonPrimitive(value));
        }

        /// <summary>The members in order; a copy, so the object may change while it is walked.</summary>
        public ICollection<KeyValuePair<string, JsonElement>> EntrySet()
        {
            return new List<KeyValuePair<string, JsonElement>>(members);
        }

        public int Size()
        {
            return members.Count;
        }

        public bool Has(string memberName)
        {
            return members.ContainsKey(memberName);
        }

        /// <summary>The member's value, or null when there is no such member.</summary>
        public JsonElement Get(string memberName)
        {
            return members.Get(memberName);
        }

        public JsonPrimitive GetAsJsonPrimitive(string memberName)
        {
            return (JsonPrimitive)members.Get(memberName);
        }

        public JsonArray GetAsJsonArray(string memberName)
        {
            return (JsonArray)members.Get(memberName);
        }

        public JsonObject GetAsJsonObject(string memberName)
        {
            return (JsonObject)members.Get(memberName);
        }

        /// <summary>Equal when they hold equal members under the same names, in any order.</summary>
        public override bool Equals(object obj)
        {
            JsonObject other = obj as JsonObject;
            if (other == null || other.members.Count != members.Count) return false;
            foreach (KeyValuePair<string, JsonElement> e in members)
                if (!other.members.ContainsKey(e.Key) || !e.Value.Equals(other.members.Get(e.Key))) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return members.Count;
        }
    }
}
