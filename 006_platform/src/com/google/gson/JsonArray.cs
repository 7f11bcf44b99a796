using System;
using System.Collections;
using System.Collections.Generic;

namespace com.google.gson
{
    /// <summary>
    /// A mutable JSON array.
    /// </summary>
    public sealed class JsonArray : JsonElement, IEnumerable<JsonElement>
    {
        private readonly List<JsonElement> elements = new List<JsonElement>();

        /// <summary>
        /// Adds a JSON value to this array. A <c>null</c> value will be converted
        /// into a <see cref="JsonNull.INSTANCE">{null}</see> value.
        /// </summary>
        public void Add(JsonElement element)
        {
            // Storing JsonNull instead of null lets Equals and the scalar getters call methods on
            // every element.
            elements.Add(element ?? JsonNull.INSTANCE);
        }

        /// <summary>
        /// Adds all the values in the specified array to this array.
        /// </summary>
        public void AddAll(JsonArray array)
        {
            // References are copied, so mutable children end up shared by both arrays.
            elements.AddRange(array.elements);
        }

        /// <summary>
        /// Returns the number of values in this array.
        /// </summary>
        public int Size()
        {
            return elements.Count;
        }

        /// <summary>
        /// Returns the value of the element at the specified position in this array.
        /// </summary>
        public JsonElement Get(int i)
        {
            // Throws ArgumentOutOfRangeException outside 0 to Size() - 1.
            return elements[i];
        }

        public IEnumerator<JsonElement> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The scalar getters treat a one-element array as its element: [5] reads as 5, while [] or
        /// [1,2] throw InvalidOperationException.
        /// </summary>
        private JsonElement Single()
        {
            if (elements.Count != 1)
            {
                throw new InvalidOperationException();
            }
            return elements[0];
        }

        public override bool GetAsBoolean()
        {
            return Single().GetAsBoolean();
        }

        public override object GetAsNumber()
        {
            return Single().GetAsNumber();
        }

        public override string GetAsString()
        {
            return Single().GetAsString();
        }

        public override double GetAsDouble()
        {
            return Single().GetAsDouble();
        }

        public override long GetAsLong()
        {
            return Single().GetAsLong();
        }

        public override int GetAsInt()
        {
            return Single().GetAsInt();
        }

        public override bool Equals(object obj)
        {
            JsonArray other = obj as JsonArray;
            if (other == null || other.elements.Count != elements.Count)
            {
                return false;
            }
            // Order matters: [1,2] differs from [2,1].
            for (int i = 0; i < elements.Count; i++)
            {
                if (!elements[i].Equals(other.elements[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Equal arrays have equal counts, so this agrees with Equals; arrays of the same
            // length share a hash.
            return elements.Count;
        }
    }
}
