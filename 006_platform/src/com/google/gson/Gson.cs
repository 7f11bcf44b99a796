/*
 * Converts .NET objects to JSON text or JsonElement trees and back, using one TypeAdapter per Type
 * that GetAdapter creates once and caches. ToJson and ToJsonTree look up the adapter for the
 * declared or runtime type and write through a JsonWriter, either text or a tree. Around each
 * write, the writer's lenient, HTML-safe and serialize-nulls settings are switched to this
 * instance's values and then restored. FromJson first parses text into a JsonElement tree, and the
 * adapter then reads from that tree. Create chooses an adapter in a fixed order: JsonElement,
 * object, excluded types, registered adapters, Nullable, built-ins, arrays, enums, maps,
 * collections, and finally reflective field binding. Container adapters resolve their element
 * adapters through the same cache and write each element through WriteRuntime.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using com.google.gson.annotations;
using com.google.gson.stream;
using java.lang;
using java.util;
using JNumberFormatException = java.lang.NumberFormatException;
using JString = java.lang.JString;

namespace com.google.gson
{
    /// <summary>
    /// Reflective JSON binding over public and non-public instance fields,
    /// base class first, in declaration order. Static, compiler-generated and
    /// non-serialized fields are excluded; enums are written by constant name
    /// (or their SerializedName); values declared as object are written by
    /// their runtime type. Registered serializers and deserializers take
    /// precedence over the built-in adapters.
    /// </summary>
    public sealed class Gson : JsonSerializationContext, JsonDeserializationContext
    {
        /// <summary>
        /// Registered serializer or deserializer objects, each keyed by the exact Type it handles.
        /// Create scans this list in order, so the first entry whose key equals the type wins.
        /// </summary>
        private readonly List<KeyValuePair<Type, object>> exactAdapters;
        /// <summary>
        /// Registrations keyed by a base class or interface. Create consults them only after no
        /// exact key matched, and the first key the adapted type is assignable to wins.
        /// </summary>
        private readonly List<KeyValuePair<Type, object>> hierarchyAdapters;
        /// <summary>
        /// Exclusion strategies consulted by ExcludeClass and ExcludeField. One strategy answering
        /// true is enough to exclude a type or field.
        /// </summary>
        private readonly List<ExclusionStrategy> strategies;
        /// <summary>
        /// Pushed onto the writer for the duration of each ToJson call, and the writer's previous
        /// value is put back afterwards.
        /// </summary>
        private readonly bool serializeNulls;
        /// <summary>
        /// Pushed onto the writer for the duration of each ToJson call, the same way as
        /// serializeNulls.
        /// </summary>
        private readonly bool htmlSafe;

        /// <summary>
        /// A context with the default binding and no registered adapters.
        /// </summary>
        public Gson() : this(new List<KeyValuePair<Type, object>>(),
                             new List<KeyValuePair<Type, object>>(),
                             new List<ExclusionStrategy>(), false, true) { }

        // Per-type adapter cache.
        private readonly ConcurrentDictionary<Type, TypeAdapter> cache =
            new ConcurrentDictionary<Type, TypeAdapter>();

        /// <summary>
        /// Keeps the given lists themselves rather than copies. Any later change to them only
        /// affects adapters that have not yet been created and cached.
        /// </summary>
        internal Gson(List<KeyValuePair<Type, object>> exact,
                      List<KeyValuePair<Type, object>> hierarchy,
                      List<ExclusionStrategy> strategies,
                      bool serializeNulls, bool htmlSafe)
        {
            exactAdapters = exact;
            hierarchyAdapters = hierarchy;
            this.strategies = strategies;
            this.serializeNulls = serializeNulls;
            this.htmlSafe = htmlSafe;
        }

        // ---------------------------------------------------------- serialize

        public string ToJson(object src)
        {
            // A null has no runtime type from which to choose an adapter, so it is sent to the
            // JsonElement overload as JsonNull.INSTANCE instead.
            return src != null ? ToJson(src, src.GetType()) : ToJson(JsonNull.INSTANCE);
        }

        public string ToJson(object src, Type typeOfSrc)
        {
            // The StringWriter gets the invariant culture as its format provider, so text output
            // does not depend on the thread's current culture.
            StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
            ToJson(src, typeOfSrc, new JsonWriter(writer));
            return writer.ToString();
        }

        public string ToJson(JsonElement element)
        {
            StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
            JsonWriter jw = new JsonWriter(writer);
            ToJson(element, jw);
            return writer.ToString();
        }

        /// <summary>
        /// The adapter is resolved before any writer setting changes. The finally block restores
        /// the caller's lenient, HTML-safe and serialize-nulls values even when the adapter throws,
        /// so a caller-supplied writer comes back in the state it was passed in.
        /// </summary>
        public void ToJson(object src, Type typeOfSrc, JsonWriter writer)
        {
            TypeAdapter adapter = GetAdapter(typeOfSrc);
            bool lenient = writer.IsLenient();
            writer.SetLenient(true);
            bool oldHtmlSafe = writer.IsHtmlSafe();
            writer.SetHtmlSafe(htmlSafe);
            bool oldSerializeNulls = writer.GetSerializeNulls();
            writer.SetSerializeNulls(serializeNulls);
            try
            {
                adapter.Write(writer, src);
            }
            finally
            {
                writer.SetLenient(lenient);
                writer.SetHtmlSafe(oldHtmlSafe);
                writer.SetSerializeNulls(oldSerializeNulls);
            }
        }

        /// <summary>
        /// Same save, set and restore sequence as the object overload, but the tree is streamed as
        /// it is without any adapter.
        /// </summary>
        public void ToJson(JsonElement jsonElement, JsonWriter writer)
        {
            bool lenient = writer.IsLenient();
            writer.SetLenient(true);
            bool oldHtmlSafe = writer.IsHtmlSafe();
            writer.SetHtmlSafe(htmlSafe);
            bool oldSerializeNulls = writer.GetSerializeNulls();
            writer.SetSerializeNulls(serializeNulls);
            try
            {
                Streams.Write(jsonElement, writer);
            }
            finally
            {
                writer.SetLenient(lenient);
                writer.SetHtmlSafe(oldHtmlSafe);
                writer.SetSerializeNulls(oldSerializeNulls);
            }
        }

        public JsonElement ToJsonTree(object src)
        {
            return src != null ? ToJsonTree(src, src.GetType()) : JsonNull.INSTANCE;
        }

        public JsonElement ToJsonTree(object src, Type typeOfSrc)
        {
            // JsonTreeWriter builds a JsonElement from the write calls instead of text. Because
            // the same adapters run here, the tree form and the string form of a value agree.
            JsonTreeWriter writer = new JsonTreeWriter();
            ToJson(src, typeOfSrc, writer);
            return writer.Get();
        }

        /// <summary>
        /// These explicit interface members are the context handed to registered serializers,
        /// letting them serialize nested values back through this instance.
        /// </summary>
        JsonElement JsonSerializationContext.Serialize(object src) { return ToJsonTree(src); }
        JsonElement JsonSerializationContext.Serialize(object src, Type typeOfSrc) { return ToJsonTree(src, typeOfSrc); }

        /// <summary>
        /// Context callback for registered deserializers. It goes through FromJson, so the same
        /// exception wrapping applies.
        /// </summary>
        object JsonDeserializationContext.Deserialize(JsonElement json, Type typeOfT) { return FromJson(json, typeOfT); }

        // --------------------------------------------------------- deserialize

        public T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public object FromJson(string json, Type typeOfT)
        {
            // A null string yields null without parsing. Otherwise the whole text is parsed into a
            // tree before binding begins.
            return json == null ? null : FromJson(new JsonParser().Parse(json), typeOfT);
        }

        public T FromJson<T>(JsonElement json) { return (T)FromJson(json, typeof(T)); }

        /// <summary>
        /// InvalidOperationException and InvalidCastException raised while reading are rewrapped as
        /// JsonSyntaxException, and every other exception passes through unchanged. The (T) cast in
        /// the generic overloads runs after this method returns, so it is not covered by this
        /// wrapping.
        /// </summary>
        public object FromJson(JsonElement json, Type typeOfT)
        {
            if (json == null) return null;
            try
            {
                return GetAdapter(typeOfT).Read(json);
            }
            catch (InvalidOperationException e)
            {
                throw new JsonSyntaxException(e);
            }
            catch (InvalidCastException e)
            {
                throw new JsonSyntaxException(e);
            }
        }

        // ---------------------------------------------------------- dispatch

        internal abstract class TypeAdapter
        {
            /// <summary>
            /// ReflectiveAdapter and MapAdapter call this right after writing a property name, so
            /// an implementation has to emit one complete JSON value.
            /// </summary>
            public abstract void Write(JsonWriter @out, object value);
            /// <summary>
            /// Receives an already parsed node. The adapters in this file return null for a JSON
            /// null.
            /// </summary>
            public abstract object Read(JsonElement json);

            /// <summary>
            /// True for the reflective adapters (fields in declaration order,
            /// serialized-form names). WriteRuntime prefers a non-reflective
            /// adapter over a reflective one.
            /// </summary>
            public virtual bool IsReflective { get { return false; } }
        }

        internal TypeAdapter GetAdapter(Type type)
        {
            // The factory is Create. Recursion is limited because ReflectiveAdapter, ArrayAdapter,
            // CollectionAdapter and MapAdapter look up their member or element adapters only
            // during Write or Read, not at construction. That lets a self-referencing type get its
            // adapter without looping.
            return cache.GetOrAdd(type, Create);
        }

        /// <summary>
        /// Order matters. Exclusion is checked before registrations, so an excluded type becomes a
        /// NullAdapter even if a serializer is registered for it. Registrations are checked before
        /// Nullable unwrapping: for int? with only int registered, neither loop matches int?, the
        /// unwrap calls GetAdapter(int), and that lookup finds the exact int entry.
        /// </summary>
        private TypeAdapter Create(Type type)
        {
            if (typeof(JsonElement).IsAssignableFrom(type)) return new JsonElementAdapter();
            // declared Object → adapt by runtime type
            if (type == typeof(object)) return new ObjectAdapter(this);
            // Excluded types are written as null and always read back as null.
            if (ExcludeClass(type, true)) return new NullAdapter();

            foreach (KeyValuePair<Type, object> entry in exactAdapters)
                if (entry.Key == type) return new TreeTypeAdapter(this, entry.Value, type);
            foreach (KeyValuePair<Type, object> entry in hierarchyAdapters)
                if (entry.Key.IsAssignableFrom(type)) return new TreeTypeAdapter(this, entry.Value, type);

            Type underlying = Nullable.GetUnderlyingType(type);
            // The underlying adapter is shared, and the built-in ones write a null value as JSON
            // null and read JSON null as null.
            if (underlying != null) return GetAdapter(underlying);

            TypeAdapter builtin = Builtin(type);
            if (builtin != null) return builtin;
            // Arrays also implement the collection interfaces, so they have to be caught here to
            // be rebuilt as real arrays rather than passed to CollectionAdapter.
            if (type.IsArray) return new ArrayAdapter(this, type.GetElementType());
            if (type.IsEnum) return new EnumAdapter(type);
            // Tested before collections because dictionaries also implement
            // ICollection<KeyValuePair<,>> and would otherwise be written as arrays of pairs.
            if (MapTypes(type, out Type keyType, out Type valueType))
                return new MapAdapter(this, type, keyType, valueType);
            Type element = CollectionElementType(type);
            if (element != null) return new CollectionAdapter(this, type, element);
            // Any type not handled above is bound field by field.
            return new ReflectiveAdapter(this, type);
        }

        /// <summary>
        /// Numeric types, string, bool and char match exactly, while Date and Calendar also match
        /// subclasses. Returns null when nothing applies, so the caller goes on to the later
        /// checks.
        /// </summary>
        private static TypeAdapter Builtin(Type t)
        {
            if (t == typeof(string)) return new StringAdapter();
            // decimal is grouped with the integral types, so it is read with decimal.Parse instead
            // of passing through a double.
            if (t == typeof(int) || t == typeof(long) || t == typeof(short) ||
                t == typeof(byte) || t == typeof(sbyte) || t == typeof(uint) ||
                t == typeof(ulong) || t == typeof(ushort) || t == typeof(decimal))
                return new NumberAdapter(t);
            if (t == typeof(double) || t == typeof(float)) return new FloatingAdapter(t);
            if (t == typeof(bool)) return new BooleanAdapter();
            if (t == typeof(char)) return new CharAdapter();
            if (typeof(Date).IsAssignableFrom(t)) return new DateAdapter();
            if (typeof(java.util.Calendar).IsAssignableFrom(t)) return new CalendarAdapter();
            return null;
        }

        /// <summary>
        /// Compiler-generated types and types skipped by a registered
        /// exclusion strategy are excluded.
        /// </summary>
        private bool ExcludeClass(Type type, bool serialize)
        {
            // Excludes a type that carries CompilerGeneratedAttribute itself; the flag is not
            // inherited from base types because the last argument is false.
            if (Attribute.IsDefined(type, typeof(CompilerGeneratedAttribute), false)) return true;
            foreach (ExclusionStrategy strategy in strategies)
                if (strategy.ShouldSkipClass(type)) return true;
            return false;
        }

        private bool ExcludeField(FieldInfo f, bool serialize)
        {
            // Static fields and fields marked [NonSerialized] are never bound.
            if (f.IsStatic || f.IsNotSerialized) return true;
            // A name containing '<' marks a compiler-emitted field such as an auto-property
            // backing field, so auto-properties are not serialized through their hidden fields.
            if (Attribute.IsDefined(f, typeof(CompilerGeneratedAttribute), false)
                || f.Name.IndexOf('<') >= 0) return true;
            // Also drops fields whose declared type is compiler generated.
            if (Attribute.IsDefined(f.FieldType, typeof(CompilerGeneratedAttribute), false)) return true;
            foreach (ExclusionStrategy strategy in strategies)
                if (strategy.ShouldSkipField(new FieldAttributes(f)) || strategy.ShouldSkipClass(f.FieldType))
                    return true;
            return false;
        }

        internal static Type CollectionElementType(Type type)
        {
            // string is ruled out first so it is never treated as a sequence of char.
            if (type == typeof(string)) return null;
            // A declared sequence interface such as IEnumerable<int> or IReadOnlyList<int> is
            // accepted directly and yields its type argument, here int.
            if (type.IsInterface && type.IsGenericType)
            {
                Type td = type.GetGenericTypeDefinition();
                if (td == typeof(IEnumerable<>) || td == typeof(ICollection<>)
                    || td == typeof(IList<>) || td == typeof(ISet<>)
                    || td == typeof(IReadOnlyCollection<>) || td == typeof(IReadOnlyList<>))
                {
                    return type.GetGenericArguments()[0];
                }
            }
            // For any other type, it counts as a collection only if it implements the non-generic
            // ICollection, ICollection<T> or IReadOnlyCollection<T>. The element type comes from
            // ICollection<T> or IReadOnlyCollection<T>, and from IEnumerable<T> only if neither
            // was found. If several match, the last one reported by GetInterfaces is used.
            bool fallback = typeof(System.Collections.ICollection).IsAssignableFrom(type);
            Type foundType = null;
            foreach (Type itf in type.GetInterfaces())
            {
                if (!itf.IsGenericType) continue;
                Type td = itf.GetGenericTypeDefinition();
                if (td == typeof(ICollection<>) || td == typeof(IReadOnlyCollection<>))
                {
                    fallback = true;
                    foundType = itf.GetGenericArguments()[0];
                }
                else if (td == typeof(IEnumerable<>) && foundType == null)
                    foundType = itf.GetGenericArguments()[0];
            }
            // For example, a class implementing only IEnumerable<int> returns null and is bound
            // reflectively. A non-generic ArrayList returns object.
            return fallback ? (foundType ?? typeof(object)) : null;
        }

        /// <summary>
        /// Key and value types of the first generic dictionary interface;
        /// a non-generic IDictionary maps object to object.
        /// </summary>
        internal static bool MapTypes(Type type, out Type key, out Type value)
        {
            // Both outputs stay null whenever false is returned.
            key = value = null;
            // GetInterfaces does not include the type itself, so a declared interface such as
            // IDictionary<string, int> is added to the front. The method stops at the first
            // generic dictionary interface in this order, and that gives (string, int).
            foreach (Type itf in (type.IsInterface ? new[] { type }.Concat(type.GetInterfaces()) : type.GetInterfaces()))
            {
                if (itf.IsGenericType)
                {
                    Type td = itf.GetGenericTypeDefinition();
                    if (td == typeof(IDictionary<,>) || td == typeof(IReadOnlyDictionary<,>))
                    {
                        Type[] a = itf.GetGenericArguments();
                        key = a[0]; value = a[1];
                        return true;
                    }
                }
            }
            // A non-generic IDictionary such as Hashtable falls back to object keys and object
            // values.
            if (typeof(System.Collections.IDictionary).IsAssignableFrom(type))
            { key = typeof(object); value = typeof(object); return true; }
            return false;
        }

        private static bool IsClassLike(Type t)
        {
            // Non-generic types and Nullable<T> qualify, but closed generics such as List<Animal>
            // do not, so WriteRuntime keeps the declared adapter for them.
            return !t.IsGenericType || Nullable.GetUnderlyingType(t) != null;
        }

        /// <summary>
        /// Writes a value by its runtime type when the declared type allows
        /// it, preferring a non-reflective adapter over a reflective one.
        /// </summary>
        internal void WriteRuntime(JsonWriter @out, object value, TypeAdapter declaredAdapter, Type declaredType)
        {
            // Traces: an object field holding 5 switches to the non-reflective number adapter. A
            // field declared Animal holding a Dog, with both adapters reflective, uses Dog's
            // adapter so Dog's extra fields are written. If Animal has a registered serializer
            // (non-reflective) and Dog is reflective, the declared registered adapter is kept. A
            // null value always goes to the declared adapter.
            TypeAdapter chosenAdapter = declaredAdapter;
            Type chosenType = declaredType;
            if (value != null && (declaredType == typeof(object) || IsClassLike(declaredType)))
                chosenType = value.GetType();
            if (chosenType != declaredType)
            {
                TypeAdapter runtime = GetAdapter(chosenType);
                if (!runtime.IsReflective) chosenAdapter = runtime;
                else if (!declaredAdapter.IsReflective) chosenAdapter = declaredAdapter;
                else chosenAdapter = runtime;
            }
            chosenAdapter.Write(@out, value);
        }

        internal static object NewInstance(Type type)
        {
            // parameterless constructor if there is one, else bypass the constructor.
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            // On this path no constructor and no field initializer runs, so every field starts as
            // zero or null.
            return System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
        }

        // ----------------------------------------------------------- adapters

        private sealed class NullAdapter : TypeAdapter
        {
            /// <summary>
            /// Backs excluded types: the value is ignored on write, and the JSON is ignored on
            /// read.
            /// </summary>
            public override void Write(JsonWriter @out, object value) { @out.NullValue(); }
            public override object Read(JsonElement json) { return null; }
        }

        private sealed class JsonElementAdapter : TypeAdapter
        {
            public override void Write(JsonWriter @out, object value) { Streams.Write((JsonElement)value, @out); }
            /// <summary>
            /// Returns the input node itself, so the result shares the parsed tree.
            /// </summary>
            public override object Read(JsonElement json) { return json; }
        }

        /// <summary>
        /// Declared Object: serializes by the runtime type. A value whose
        /// runtime type resolves to this adapter is written as {}. Reads JSON
        /// arrays back as lists and JSON objects as ordered string-keyed maps.
        /// </summary>
        private sealed class ObjectAdapter : TypeAdapter
        {
            private readonly Gson gson;
            public ObjectAdapter(Gson gson) { this.gson = gson; }

            /// <summary>
            /// The runtime type's adapter does the work. A plain object instance resolves back to
            /// an ObjectAdapter, which would recurse forever, so it is written as an empty object
            /// instead.
            /// </summary>
            public override void Write(JsonWriter @out, object value)
            {
                if (value == null) { @out.NullValue(); return; }
                TypeAdapter delegated = gson.GetAdapter(value.GetType());
                if (delegated is ObjectAdapter) { @out.BeginObject(); @out.EndObject(); return; }
                delegated.Write(@out, value);
            }

            /// <summary>
            /// Recurses through the tree. Numbers always become double, so {"n":1} reads as a map
            /// from "n" to 1.0. Booleans become bool and any other primitive becomes a string.
            /// </summary>
            public override object Read(JsonElement json)
            {
                if (json is JsonNull) return null;
                JsonArray array = json as JsonArray;
                if (array != null)
                {
                    List<object> listValue = new List<object>();
                    foreach (JsonElement element in array) listValue.Add(Read(element));
                    return listValue;
                }
                JsonObject obj = json as JsonObject;
                if (obj != null)
                {
                    JavaLinkedHashMap<string, object> map = new JavaLinkedHashMap<string, object>();
                    foreach (KeyValuePair<string, JsonElement> entry in obj.EntrySet())
                        map.Put(entry.Key, Read(entry.Value));
                    return map;
                }
                JsonPrimitive primitive = json as JsonPrimitive;
                if (primitive != null)
                {
                    if (primitive.IsBoolean()) return primitive.GetAsBoolean();
                    if (primitive.IsNumber()) return primitive.GetAsDouble();
                    return primitive.GetAsString();
                }
                // Reached only for a node that is neither null, array, object nor primitive.
                return null;
            }
        }

        /// <summary>
        /// Adapts a registered JsonSerializer and/or JsonDeserializer; the
        /// missing direction falls back to the built-in adapter for the type.
        /// </summary>
        private sealed class TreeTypeAdapter : TypeAdapter
        {
            private readonly Gson gson;
            private readonly Type type;
            private readonly MethodInfo serialize;
            private readonly MethodInfo deserialize;
            private readonly object adapter;
            /// <summary>
            /// Built on first need by Fallback and reused afterwards.
            /// </summary>
            private TypeAdapter fallback;

            /// <summary>
            /// Finds the generic JsonSerializer&lt;&gt; and JsonDeserializer&lt;&gt; interfaces on
            /// the registered object by reflection, and one object can supply both directions.
            /// Failure surfaces as ArgumentException from GetAdapter the first time the type is
            /// adapted.
            /// </summary>
            public TreeTypeAdapter(Gson gson, object adapter, Type type)
            {
                this.gson = gson;
                this.adapter = adapter;
                this.type = type;
                foreach (Type itf in adapter.GetType().GetInterfaces())
                {
                    if (!itf.IsGenericType) continue;
                    if (itf.GetGenericTypeDefinition() == typeof(JsonSerializer<>)) serialize = itf.GetMethod("Serialize");
                    else if (itf.GetGenericTypeDefinition() == typeof(JsonDeserializer<>)) deserialize = itf.GetMethod("Deserialize");
                }
                if (serialize == null && deserialize == null)
                    throw new System.ArgumentException("Not a JsonSerializer or JsonDeserializer: " + adapter.GetType());
            }

            /// <summary>
            /// Repeats the tail of Create but skips the registrations, the exclusion check and the
            /// cache. Because of that, a direction without a registered handler can never resolve
            /// back to this TreeTypeAdapter.
            /// </summary>
            private TypeAdapter Fallback()
            {
                if (fallback == null)
                {
                    Type t = Nullable.GetUnderlyingType(type) ?? type;
                    fallback = Builtin(t);
                    if (fallback == null)
                    {
                        if (t.IsEnum) fallback = new EnumAdapter(t);
                        else if (MapTypes(t, out Type k, out Type v)) fallback = new MapAdapter(gson, t, k, v);
                        else
                        {
                            Type e = CollectionElementType(t);
                            fallback = e != null ? (TypeAdapter)new CollectionAdapter(gson, t, e) : new ReflectiveAdapter(gson, t);
                        }
                    }
                }
                return fallback;
            }

            public override void Write(JsonWriter @out, object value)
            {
                // Without a serializer, the fallback handles everything, including null. With one,
                // a null is written as JSON null and the serializer is never called.
                if (serialize == null) { Fallback().Write(@out, value); return; }
                if (value == null) { @out.NullValue(); return; }
                JsonElement element;
                try
                {
                    // The serializer receives the value, the Type this adapter was created for
                    // (which for a hierarchy match is the concrete type, not the registered key)
                    // and this Gson as its context.
                    element = (JsonElement)serialize.Invoke(adapter, new[] { value, type, gson });
                }
                catch (TargetInvocationException e)
                {
                    // Rethrows the serializer's own exception with its original stack trace
                    // instead of the reflection wrapper. The bare throw after it is never reached;
                    // it only lets the catch block end without assigning element.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                Streams.Write(element, @out);
            }

            public override object Read(JsonElement json)
            {
                if (deserialize == null) return Fallback().Read(json);
                // JSON null short-circuits to null, so deserializers never see a JsonNull.
                if (json.IsJsonNull()) return null;
                try
                {
                    return deserialize.Invoke(adapter, new object[] { json, type, gson });
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
        }

        // ----- built-in adapters

        private sealed class StringAdapter : TypeAdapter
        {
            public override void Write(JsonWriter @out, object value) { @out.Value((string)value); }
            /// <summary>
            /// Any primitive is accepted through its string form, while arrays and objects are
            /// rejected.
            /// </summary>
            public override object Read(JsonElement json)
            {
                if (json.IsJsonNull()) return null;
                JsonPrimitive p = json as JsonPrimitive;
                if (p != null) return p.GetAsString();
                throw new JsonSyntaxException("Expected a string but was " + json);
            }
        }

        private sealed class BooleanAdapter : TypeAdapter
        {
            public override void Write(JsonWriter @out, object value)
            {
                if (value == null) { @out.NullValue(); return; }
                @out.Value((bool)value);
            }
            public override object Read(JsonElement json)
            {
                if (json.IsJsonNull()) return null;
                JsonPrimitive p = json as JsonPrimitive;
                // String primitives are parsed as text, and other primitives go through
                // GetAsBoolean.
                if (p != null) return p.IsString() ? JavaNumbers.ParseBoolean(p.GetAsString()) : p.GetAsBoolean();
                throw new JsonSyntaxException("Expected a boolean but was " + json);
            }
        }

        private sealed class CharAdapter : TypeAdapter
        {
            public override void Write(JsonWriter @out, object value)
            {
                // A char is written as a one-character string.
                @out.Value(value == null ? (string)null : ((char)value).ToString());
            }
            public override object Read(JsonElement json)
            {
                if (json.IsJsonNull()) return null;
                string s = json.GetAsString();
                // Only a one-character string is accepted: "x" reads as 'x', while "" or "ab"
                // throws.
                if (s.Length != 1) throw new JsonSyntaxException("Expecting character, got: " + s);
                return s[0];
            }
        }

        private sealed class NumberAdapter : TypeAdapter
        {
            private readonly Type type;
            public NumberAdapter(Type type) { this.type = type; }
            public override void Write(JsonWriter @out, object value)
            {
                if (value == null) { @out.NullValue(); return; }
                @out.Value(new JsonWriter.Number(value));
            }
            /// <summary>
            /// Booleans, arrays and objects are rejected before parsing begins. Both number and
            /// string primitives are accepted, so 7 and "7" read the same.
            /// </summary>
            public override object Read(JsonElement json)
            {
                if (json.IsJsonNull()) return null;
                JsonPrimitive p = json as JsonPrimitive;
                if (p == null || p.IsBoolean()) throw new JsonSyntaxException("Expected a number but was " + json);
                try
                {
                    // NumberStyles.Float allows a sign, a decimal point and an exponent, so
                    // "1.5e3" reads as 1500.
                    if (type == typeof(decimal)) return decimal.Parse(p.GetAsString(), NumberStyles.Float, CultureInfo.InvariantCulture);
                    // long, uint and ulong parse to 64 bits; the other integral types go through
                    // int. A ulong above long.MaxValue is read directly from its digits.
                    bool wide = type == typeof(long) || type == typeof(uint) || type == typeof(ulong);
                    // NumberStyles.None takes digits only, so 18446744073709551615 fits here even
                    // though it exceeds long. Input such as "-1" fails this TryParse and continues
                    // to the long path.
                    if (type == typeof(ulong) && ulong.TryParse(p.GetAsString(), NumberStyles.None, CultureInfo.InvariantCulture, out ulong u)) return u;
                    // String primitives go through the Java-style parsers. short, byte, sbyte,
                    // ushort and int are all read as int first and then narrowed below.
                    long l = p.IsString() ? (wide ? JavaNumbers.ParseLong(p.GetAsString()) : JavaNumbers.ParseInt(p.GetAsString()))
                                          : (wide ? p.GetAsLong() : p.GetAsInt());
                    if (type == typeof(int)) return (int)l;
                    if (type == typeof(long)) return l;
                    if (type == typeof(short)) return (short)l;
                    if (type == typeof(byte)) return (byte)l;
                    if (type == typeof(sbyte)) return (sbyte)l;
                    if (type == typeof(uint)) return (uint)l;
                    if (type == typeof(ushort)) return (ushort)l;
                    return (ulong)l;
                }
                catch (JNumberFormatException e) { throw new JsonSyntaxException((System.Exception)e); }
                catch (System.FormatException e) { throw new JsonSyntaxException((System.Exception)e); }
            }
        }

        private sealed class FloatingAdapter : TypeAdapter
        {
            private readonly Type type;
            public FloatingAdapter(Type type) { this.type = type; }
            /// <summary>
            /// The conversion to double only feeds the NaN and infinity check. The original boxed
            /// value is what gets written.
            /// </summary>
            public override void Write(JsonWriter @out, object value)
            {
                if (value == null) { @out.NullValue(); return; }
                double d = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // NaN, positive infinity and negative infinity are rejected with
                // ArgumentException.
                if (double.IsNaN(d) || double.IsInfinity(d))
                    throw new System.ArgumentException(JString.ValueOf(value) + " is not a valid double value as per JSON specification. To override this behavior, use GsonBuilder.serializeSpecialDoubleValues() method.");
                @out.Value(new JsonWriter.Number(value));
            }
            public override object Read(JsonElement json)
            {
                if (json.IsJsonNull()) return null;
                try
                {
                    double d = json.GetAsDouble();
                    // The result is boxed as float for float targets because a boxed double cannot
                    // be stored into a float field or float array element.
                    return type == typeof(float) ? (object)(float)d : d;
                }
                catch (JNumberFormatException e) { throw new JsonSyntaxException((System.Exception)e); }
            }
        }

        private sealed class DateAdapter : TypeAdapter // Date("MMM d, yyyy h:mm:ss tt")
        {
            public override void Write(JsonWriter @out, object value)
            {
                if (value == null) { @out.NullValue(); return; }
                // Milliseconds since the epoch are turned into wall-clock time in the default time
                // zone. The output therefore depends on the machine's zone, and the pattern has no
                // fractional seconds, so milliseconds are dropped.
                System.DateTime local = java.util.Calendar.ToLocal(((Date)value).GetTime(), java.util.TimeZone.GetDefault());
                @out.Value(local.ToString("MMM d, yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
            }
            public override object Read(JsonElement json)
            {
                if (json.IsJsonNull()) return null;
                string s = json.GetAsString();
                System.DateTime local;
                // The exact write pattern is tried first and then general invariant parsing. The
                // result is interpreted in the default zone, and text neither can parse throws
                // with the input as its message.
                if (System.DateTime.TryParseExact(s, "MMM d, yyyy h:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out local)
                    || System.DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out local))
                    return new Date(java.util.Calendar.FromLocal(local, java.util.TimeZone.GetDefault()));
                throw new JsonSyntaxException(s);
            }
        }

        private sealed class CalendarAdapter : TypeAdapter
        {
            public override void Write(JsonWriter @out, object value)
            {
                // Written as an object with six numeric fields from year down to second.
                // Milliseconds and the time zone are not included.
                if (value == null) { @out.NullValue(); return; }
                java.util.Calendar c = (java.util.Calendar)value;
                @out.BeginObject();
                @out.Name("year").Value((long)c.Get(java.util.Calendar.YEAR));
                @out.Name("month").Value((long)c.Get(java.util.Calendar.MONTH));
                @out.Name("dayOfMonth").Value((long)c.Get(java.util.Calendar.DAY_OF_MONTH));
                @out.Name("hourOfDay").Value((long)c.Get(java.util.Calendar.HOUR_OF_DAY));
                @out.Name("minute").Value((long)c.Get(java.util.Calendar.MINUTE));
                @out.Name("second").Value((long)c.Get(java.util.Calendar.SECOND));
                @out.EndObject();
            }
            public override object Read(JsonElement json)
            {
                if (json.IsJsonNull()) return null;
                JsonObject o = json.GetAsJsonObject();
                // Rebuilt from the same six fields in constructor order. Any other members of the
                // object are ignored.
                return new java.util.GregorianCalendar(o.Get("year").GetAsInt(), o.Get("month").GetAsInt(),
                    o.Get("dayOfMonth").GetAsInt(), o.Get("hourOfDay").GetAsInt(),
                    o.Get("minute").GetAsInt(), o.Get("second").GetAsInt());
            }
        }

        private sealed class EnumAdapter : TypeAdapter
        {
            private readonly Type type;
            private readonly Dictionary<string, object> nameToConstant = new Dictionary<string, object>();
            private readonly Dictionary<object, string> constantToName = new Dictionary<object, string>();
            /// <summary>
            /// The public static fields of an enum are its constants. SerializedName replaces the
            /// wire name; two constants sharing one underlying value map to the same boxed key, so
            /// the last one enumerated supplies the written name, while both names stay readable.
            /// </summary>
            public EnumAdapter(Type type)
            {
                this.type = type;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    object constant = f.GetValue(null);
                    SerializedNameAttribute name = (SerializedNameAttribute)Attribute.GetCustomAttribute(f, typeof(SerializedNameAttribute));
                    string wire = name != null ? name.Value : f.Name;
                    nameToConstant[wire] = constant;
                    constantToName[constant] = wire;
                }
            }
            public override void Write(JsonWriter @out, object value)
            {
                string name;
                // A value not among the constants, such as a combination of flags, falls back to
                // ToString(). That text only reads back if it happens to equal a wire name.
                @out.Value(value == null ? (string)null : (constantToName.TryGetValue(value, out name) ? name : value.ToString()));
            }
            public override object Read(JsonElement json)
            {
                if (json.IsJsonNull()) return null;
                object constant;
                // Unknown names read as null. For a non-nullable enum field, ReflectiveAdapter
                // then leaves the field's current value in place.
                return nameToConstant.TryGetValue(json.GetAsString(), out constant) ? constant : null;
            }
        }

        private sealed class ArrayAdapter : TypeAdapter
        {
            private readonly Gson gson;
            private readonly Type componentType;
            public ArrayAdapter(Gson gson, Type componentType) { this.gson = gson; this.componentType = componentType; }
            public override void Write(JsonWriter @out, object value)
            {
                if (value == null) { @out.NullValue(); return; }
                TypeAdapter adapter = gson.GetAdapter(componentType);
                @out.BeginArray();
                // Each element is written by its runtime type where allowed, so object[] { 1, "a"
                // } is written as [1,"a"].
                foreach (object e in (System.Array)value) gson.WriteRuntime(@out, e, adapter, componentType);
                @out.EndArray();
            }
            public override object Read(JsonElement json)
            {
                if (json.IsJsonNull()) return null;
                JsonArray array = json.GetAsJsonArray();
                TypeAdapter adapter = gson.GetAdapter(componentType);
                // The array is sized to the JSON array's length.
                System.Array value = System.Array.CreateInstance(componentType, array.Size());
                for (int i = 0; i < array.Size(); i++)
                {
                    object element = adapter.Read(array.Get(i));
                    // a null for a value-type component keeps the default.
                    if (element != null || !componentType.IsValueType) value.SetValue(element, i);
                }
                return value;
            }
        }

        private sealed class CollectionAdapter : TypeAdapter
        {
            private readonly Gson gson;
            private readonly Type type;
            private readonly Type elementType;
            public CollectionAdapter(Gson gson, Type type, Type elementType) { this.gson = gson; this.type = type; this.elementType = elementType; }
            public override void Write(JsonWriter @out, object value)
            {
                if (value == null) { @out.NullValue(); return; }
                TypeAdapter adapter = gson.GetAdapter(elementType);
                @out.BeginArray();
                foreach (object e in (System.Collections.IEnumerable)value) gson.WriteRuntime(@out, e, adapter, elementType);
                @out.EndArray();
            }
            public override object Read(JsonElement json)
            {
                if (json.IsJsonNull()) return null;
                JsonArray array = json.GetAsJsonArray();
                TypeAdapter adapter = gson.GetAdapter(elementType);
                // Concrete types are instantiated directly. For an interface or abstract declared
                // type, ISet<T> becomes JavaLinkedHashSet<T> and everything else becomes List<T>,
                // so a declared IReadOnlyList<int> comes back as a List<int>.
                Type built = type;
                if (type.IsInterface || type.IsAbstract)
                    built = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ISet<>)
                        ? typeof(JavaLinkedHashSet<>).MakeGenericType(elementType)
                        : typeof(System.Collections.Generic.List<>).MakeGenericType(elementType);
                object collection = NewInstance(built);
                // Add(T) is looked up by element type. When it is absent, the collection has to
                // implement the non-generic IList for the fallback Add below.
                MethodInfo add = built.GetMethod("Add", new[] { elementType });
                foreach (JsonElement element in array)
                {
                    object item = adapter.Read(element);
                    // A null for a non-nullable value element becomes its default, so [1,null,3]
                    // read into List<int> gives 1, 0, 3 instead of failing in Add.
                    if (item == null && elementType.IsValueType && Nullable.GetUnderlyingType(elementType) == null)
                        item = System.Activator.CreateInstance(elementType);
                    if (add != null) add.Invoke(collection, new[] { item });
                    else ((System.Collections.IList)collection).Add(item);
                }
                return collection;
            }
        }

        private sealed class MapAdapter : TypeAdapter
        {
            private readonly Gson gson;
            private readonly Type type, keyType, valueType;
            public MapAdapter(Gson gson, Type type, Type keyType, Type valueType)
            { this.gson = gson; this.type = type; this.keyType = keyType; this.valueType = valueType; }
            public override void Write(JsonWriter @out, object value)
            {
                if (value == null) { @out.NullValue(); return; }
                TypeAdapter vAdapter = gson.GetAdapter(valueType);
                @out.BeginObject();
                foreach (object entry in (System.Collections.IEnumerable)value)
                {
                    object key, mapValue;
                    // Non-generic dictionaries enumerate DictionaryEntry values. Generic ones
                    // yield KeyValuePair values, whose Key and Value properties are read by
                    // reflection.
                    if (entry is System.Collections.DictionaryEntry) { var kv = (System.Collections.DictionaryEntry)entry; key = kv.Key; mapValue = kv.Value; }
                    else
                    {
                        Type t = entry.GetType();
                        key = t.GetProperty("Key").GetValue(entry, null);
                        mapValue = t.GetProperty("Value").GetValue(entry, null);
                    }
                    // Every key is written as a name using its string form, and each value is
                    // written by its runtime type where allowed.
                    @out.Name(JString.ValueOf(key));
                    gson.WriteRuntime(@out, mapValue, vAdapter, valueType);
                }
                @out.EndObject();
            }
            public override object Read(JsonElement json)
            {
                if (json.IsJsonNull()) return null;
                JsonObject obj = json.GetAsJsonObject();
                System.Collections.IDictionary map = (System.Collections.IDictionary)
                    NewInstance(type.IsInterface || type.IsAbstract
                        ? typeof(JavaLinkedHashMap<,>).MakeGenericType(keyType, valueType) : type);
                TypeAdapter kAdapter = gson.GetAdapter(keyType), vAdapter = gson.GetAdapter(valueType);
                foreach (KeyValuePair<string, JsonElement> entry in obj.EntrySet())
                {
                    // Names are used unchanged for string or object keys. Any other key type is
                    // read from a string primitive built from the name, so "42" becomes 42 for int
                    // keys.
                    object key = (keyType == typeof(string) || keyType == typeof(object))
                        ? entry.Key : kAdapter.Read(new JsonPrimitive(entry.Key));
                    // Names in one JSON object are distinct, so this fires only when two different
                    // names convert to the same key.
                    if (map.Contains(key))
                        throw new JsonSyntaxException("duplicate key: " + key);
                    map[key] = vAdapter.Read(entry.Value);
                }
                return map;
            }
        }

        private sealed class ReflectiveAdapter : TypeAdapter
        {
            private readonly Gson gson;
            private readonly Type type;

            // Field set is computed once on first use.
            private List<BoundField> boundFields;

            public ReflectiveAdapter(Gson gson, Type type)
            {
                this.gson = gson;
                this.type = type;
            }

            public override bool IsReflective { get { return true; } }

            /// <summary>
            /// Built on first use rather than in the constructor, which keeps GetAdapter from
            /// recursing for self-referencing types. An interface type gets an empty list and is
            /// written as {}.
            /// </summary>
            private List<BoundField> Fields()
            {
                if (boundFields != null) return boundFields;

                List<BoundField> result = new List<BoundField>();
                HashSet<string> seen = new HashSet<string>();

                if (!type.IsInterface)
                {
                    // declared fields of each class up the hierarchy.
                    for (Type c = type; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
                    {
                        FieldInfo[] fields = c.GetFields(BindingFlags.Public | BindingFlags.NonPublic
                            | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                        // declaration order by metadata token.
                        System.Array.Sort(fields, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
                        foreach (FieldInfo field in fields)
                        {
                            bool serialize = !gson.ExcludeClass(field.FieldType, true)
                                             && !gson.ExcludeField(field, true);
                            bool deserialize = !gson.ExcludeClass(field.FieldType, false)
                                               && !gson.ExcludeField(field, false);
                            // A field is dropped only when it is excluded in both directions.
                            if (!serialize && !deserialize) continue;
                            SerializedNameAttribute nameAttr = (SerializedNameAttribute)Attribute.GetCustomAttribute(field, typeof(SerializedNameAttribute), false);
                            string name = nameAttr != null ? nameAttr.Value : field.Name;
                            // Names must be unique across the whole hierarchy. A private "id"
                            // declared in both a base class and a derived class, or a
                            // SerializedName that collides with another field, throws
                            // ArgumentException on first use.
                            if (!seen.Add(name))
                                throw new System.ArgumentException(type + " declares multiple JSON fields named " + name);
                            // Keeps the resolved JSON name and the two direction flags together
                            // with the field.
                            result.Add(new BoundField { Name = name, Field = field, Serialized = serialize, Deserialized = deserialize });
                        }
                    }
                }
                return boundFields = result;
            }

            public override void Write(JsonWriter @out, object value)
            {
                if (value == null) { @out.NullValue(); return; }
                @out.BeginObject();
                // Fields are written in the order collected. The adapter for each field is looked
                // up through the cache on every write.
                foreach (BoundField bf in Fields())
                {
                    if (!bf.Serialized) continue;
                    @out.Name(bf.Name);
                    object child = bf.Field.GetValue(value);
                    TypeAdapter fieldAdapter = gson.GetAdapter(bf.Field.FieldType);
                    gson.WriteRuntime(@out, child, fieldAdapter, bf.Field.FieldType);
                }
                @out.EndObject();
            }

            /// <summary>
            /// Non-object input throws JsonSyntaxException. Fields absent from the JSON keep the
            /// value given by NewInstance, whether from the constructor or zeroed.
            /// </summary>
            public override object Read(JsonElement json)
            {
                if (json.IsJsonNull()) return null;
                JsonObject obj = json as JsonObject;
                if (obj == null) throw new JsonSyntaxException("Expected BEGIN_OBJECT but was " + json);
                object instance = NewInstance(type);
                Dictionary<string, BoundField> byName = new Dictionary<string, BoundField>();
                // The name lookup is rebuilt on each Read from the cached field list.
                foreach (BoundField bf in Fields()) byName[bf.Name] = bf;
                foreach (KeyValuePair<string, JsonElement> entry in obj.EntrySet())
                {
                    BoundField bf;
                    // Unknown names are ignored, as are fields excluded from deserialization.
                    if (!byName.TryGetValue(entry.Key, out bf) || !bf.Deserialized) continue; // absent: keep default
                    Type t = bf.Field.FieldType;
                    object loaded = gson.GetAdapter(t).Read(entry.Value);
                    bool isPrimitive = t.IsValueType && Nullable.GetUnderlyingType(t) == null;
                    // A null for a non-nullable value type leaves the field alone, so
                    // {"count":null} keeps count at its constructed value instead of failing in
                    // SetValue.
                    if (loaded != null || !isPrimitive) bf.Field.SetValue(instance, loaded);
                }
                return instance;
            }

            /// <summary>
            /// Mutable record that links a JSON name to its field and to the directions it takes
            /// part in.
            /// </summary>
            private sealed class BoundField
            {
                public string Name;
                public FieldInfo Field;
                public bool Serialized, Deserialized;
            }
        }
    }
}
