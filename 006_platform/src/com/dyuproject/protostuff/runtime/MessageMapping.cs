/*
 * Builds, once per data class, the ordered list of fields that go on the protobuf wire, and writes
 * an object's values under their field numbers. For caches the mapping per type. The constructor
 * walks the class and its bases, numbers the fields either all by Tag or all sequentially, and
 * orders them by number. WriteTo then reads each field by reflection and hands the value to
 * WriteField, which unwraps nullables and collections. WriteScalarOrMessage picks the wire call
 * per type and recurses through For for nested messages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace com.dyuproject.protostuff.runtime
{
    /// <summary>
    /// The reflective mapping of a data class onto its protobuf wire form: the fields that are not
    /// <c>NotSerialized</c>, walking up through the bases, each taken under its <c>@Tag</c> number (or a
    /// sequential number when the fields have no tags). It writes the wire bytes straight from the fields.
    /// </summary>
    internal sealed class MessageMapping
    {
        /// <summary>
        /// Shared by all threads; under a race GetOrAdd may run the constructor more than once for
        /// one type, but every caller then gets the one mapping stored.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, MessageMapping> cache =
            new ConcurrentDictionary<Type, MessageMapping>();

        private readonly List<MappedField> fields = new List<MappedField>();

        private sealed class MappedField
        {
            internal int Number;
            internal FieldInfo Field;
        }

        internal static MessageMapping For(Type type)
        {
            return cache.GetOrAdd(type, t => new MessageMapping(t));
        }

        private MessageMapping(Type type)
        {
            // Base fields first.
            List<FieldInfo> fieldsIn = new List<FieldInfo>();
            List<Type> chain = new List<Type>();

            // Inserting at the front puts the topmost base first, so for B deriving from A the
            // chain is A, B, and sequential numbers run on from A's fields into B's.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }

            foreach (Type t in chain)
            {
                FieldInfo[] declared = t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                // Reflection does not promise a field order, so the fields are sorted by metadata
                // token, which gives each class's own fields a fixed order for the sequential
                // numbers.
                Array.Sort(declared, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));

                foreach (FieldInfo field in declared)
                {
                    // Backing fields of auto-properties have '<' in their names, so only
                    // explicitly declared fields are mapped.
                    if (!field.IsNotSerialized && field.Name.IndexOf('<') < 0)
                    {
                        fieldsIn.Add(field);
                    }
                }
            }

            int automaticNumber = 0;
            bool tagged = false;

            foreach (FieldInfo field in fieldsIn)
            {
                // A deprecated field is not written, but still takes up its sequential number.
                if (Attribute.IsDefined(field, typeof(java.lang.DeprecatedAttribute), false))
                {
                    // Untagged fields x, deprecated y and z get 1 and 3, so y's number is never
                    // reused.
                    automaticNumber++;
                    continue;
                }

                Tag tag = (Tag) Attribute.GetCustomAttribute(field, typeof(Tag), false);
                int number;

                if (tag == null)
                {
                    if (tagged)
                    {
                        // mixing tagged and untagged fields leaves no number for the untagged ones.
                        throw new java.lang.RuntimeException(
                            "When using annotation-based mapping, all fields must be annotated with @Tag");
                    }

                    number = ++automaticNumber;
                }
                else
                {
                    // Only mapped fields are in the list here, so a tag after any untagged field
                    // fails, just as an untagged field after a tag fails above.
                    if (!tagged && fields.Count > 0)
                    {
                        throw new java.lang.RuntimeException(
                            "When using annotation-based mapping, all fields must be annotated with @Tag");
                    }

                    tagged = true;
                    // Tagged numbers come straight from the attribute and may collide, which the
                    // sorted pass below catches.
                    number = tag.Value();

                    if (number < 1)
                    {
                        throw new java.lang.RuntimeException("Invalid field number: " + number + " on " + type);
                    }
                }

                fields.Add(new MappedField { Number = number, Field = field });
            }

            // A sorted map rejects two fields under one number and orders the fields by number for the wire.
            SortedDictionary<int, MappedField> ordered = new SortedDictionary<int, MappedField>();

            foreach (MappedField mapped in fields)
            {
                if (ordered.ContainsKey(mapped.Number))
                {
                    throw new ArgumentException("Duplicate field number: " + mapped.Number + " on " + type);
                }

                ordered[mapped.Number] = mapped;
            }

            // Tags 3 on the first field and 1 on the second leave the list as 1, then 3, which is
            // the order WriteTo writes.
            fields = new List<MappedField>(ordered.Values);
        }

        internal void WriteTo(ProtobufOutput output, Object message)
        {
            foreach (MappedField mapped in fields)
            {
                // Each field is read by reflection on every write; only the field list is kept
                // between writes.
                WriteField(output, mapped.Number, mapped.Field.FieldType, mapped.Field.GetValue(message));
            }
        }

        private static void WriteField(ProtobufOutput output, int number, Type type, Object value)
        {
            Type nullable = Nullable.GetUnderlyingType(type);

            // A null nullable writes nothing; a set one arrives boxed as its underlying value and
            // is written as that type.
            if (nullable != null)
            {
                if (value != null)
                {
                    WriteScalarOrMessage(output, number, nullable, value);
                }

                return;
            }

            if (type.IsValueType)
            {
                // Plain value types are always written, zero and false included, so every such
                // field appears on the wire.
                WriteScalarOrMessage(output, number, type, value);
                return;
            }

            if (value == null)
            {
                return;
            }

            // A collection is its elements, each under the field's number. The element type is the
            // declared one where it is known, else the item's own; null items are skipped.
            if (type != typeof(string) && type != typeof(byte[]) && value is System.Collections.IEnumerable)
            {
                // A declared List<int> yields int; a declared ArrayList yields null, and then each
                // item's own type is used.
                Type elementType = ElementType(type);

                foreach (Object item in (System.Collections.IEnumerable) value)
                {
                    if (item != null)
                    {
                        WriteScalarOrMessage(output, number, elementType ?? item.GetType(), item);
                    }
                }

                return;
            }

            WriteScalarOrMessage(output, number, type, value);
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }

            // For a class the search runs over its interfaces; for an interface only the type
            // itself is checked, so a declared IEnumerable<T> matches here.
            foreach (Type i in type.IsInterface ? new [] { type } : type.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>))
                {
                    return i.GetGenericArguments()[0];
                }
            }

            // An interface such as IList<T> is not IEnumerable<T> itself, so its inherited
            // interfaces are searched here to find T.
            foreach (Type i in type.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>))
                {
                    return i.GetGenericArguments()[0];
                }
            }

            // When no generic IEnumerable<T> is found, the caller falls back to each item's
            // runtime type.
            return null;
        }

        private static void WriteScalarOrMessage(ProtobufOutput output, int number, Type type, Object value)
        {
            if (type == typeof(int))
            {
                output.WriteInt32(number, (int) value);
            }
            else if (type == typeof(short))
            {
                output.WriteUInt32(number, (short) value);
            }
            else if (type == typeof(sbyte))
            {
                output.WriteUInt32(number, (sbyte) value);
            }
            else if (type == typeof(char))
            {
                output.WriteUInt32(number, (char) value);
            }
            else if (type == typeof(byte))
            {
                output.WriteUInt32(number, (byte) value);
            }
            else if (type == typeof(ushort))
            {
                output.WriteUInt32(number, (ushort) value);
            }
            else if (type == typeof(uint))
            {
                // A uint widens to a non-negative long, which has the same varint bytes.
                output.WriteInt64(number, (uint) value);
            }
            else if (type == typeof(ulong))
            {
                // A ulong keeps its 64 bits as a long, which has the same varint bytes.
                output.WriteInt64(number, unchecked((long) (ulong) value));
            }
            else if (type == typeof(long))
            {
                output.WriteInt64(number, (long) value);
            }
            else if (type == typeof(bool))
            {
                output.WriteBool(number, (bool) value);
            }
            else if (type == typeof(float))
            {
                // The float's IEEE bits are written as a fixed 32-bit value; going through the
                // byte array keeps them unchanged.
                output.WriteFixed32(number, BitConverter.ToInt32(BitConverter.GetBytes((float) value), 0));
            }
            else if (type == typeof(double))
            {
                // A double's 64 bits are written the same way.
                output.WriteFixed64(number, BitConverter.DoubleToInt64Bits((double) value));
            }
            else if (type == typeof(string))
            {
                output.WriteString(number, (string) value);
            }
            else if (type == typeof(byte[]))
            {
                output.WriteBytes(number, (byte[]) value);
            }
            else if (type.IsEnum)
            {
                // An enum is written by its integer value.
                output.WriteInt32(number, Convert.ToInt32(value));
            }
            else
            {
                // A nested message goes under its field number as a length-delimited scope of its own.
                ProtobufOutput nested = new ProtobufOutput();

                // The nested mapping is found from the value's runtime type, so a subclass
                // instance writes its own fields too.
                For(value.GetType()).WriteTo(nested, value);
                output.WriteBytes(number, nested.ToArray());
            }
        }
    }
}
