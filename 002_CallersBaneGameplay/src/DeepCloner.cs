/*
 * Deep-copies object graphs using one cached plan per runtime type. CloneInternal is the single
 * path for every nested value. Null stays null. Types judged immutable or configured as ignored
 * are returned as they are. Objects already cloned in this call come from the identity map.
 * Everything else runs its plan. Each plan records its new object in the map before cloning its
 * contents, so cycles and shared references end up as one clone. Plans cover delegates, arrays,
 * List, HashSet and Dictionary; any other type has its fields copied one by one through emitted IL
 * or reflection.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace CallersBane.Gameplay {

public sealed class DeepCloner {
    /// <summary>
    /// Sentinel plan. CloneInternal compares against it by reference and returns shared objects
    /// without touching the identity map.
    /// </summary>
    private static readonly CloneFn Share = (c, s, m) => s;
    /// <summary>
    /// Looked up without binding flags, which finds only public methods, so CloneInternal must stay
    /// public for the emitted IL to call it.
    /// </summary>
    private static readonly MethodInfo CloneInternalMethod = typeof(DeepCloner).GetMethod("CloneInternal");
    /// <summary>
    /// The indexer setter, used by the emitted IL to store clones[source] = dst.
    /// </summary>
    private static readonly MethodInfo SetItem = typeof(Dictionary<object, object>).GetMethod("set_Item");
    private static readonly MethodInfo GetTypeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle");
    /// <summary>
    /// Creates instances without running any constructor, so every field starts at its default.
    /// </summary>
    private static readonly MethodInfo GetUninitialized = typeof(FormatterServices).GetMethod("GetUninitializedObject");

    /// <summary>
    /// Static, so it affects every DeepCloner: after one emit attempt throws, all later plans use
    /// reflection.
    /// </summary>
    public static bool UseEmit = true;

    /// <summary>
    /// Types that are returned as they are instead of cloned, matched exactly.
    /// </summary>
    private readonly HashSet<Type> ignore = new HashSet<Type>();
    /// <summary>
    /// Base types or interfaces; any type assignable to one of them is shared too.
    /// </summary>
    private readonly List<Type> ignoreAssignable = new List<Type>();
    /// <summary>
    /// Fields whose value is copied by reference into the clone.
    /// </summary>
    private readonly HashSet<FieldInfo> sharedFields = new HashSet<FieldInfo>();
    /// <summary>
    /// Fields never written in the clone, so they keep their default value.
    /// </summary>
    private readonly HashSet<FieldInfo> nulledFields = new HashSet<FieldInfo>();
    /// <summary>
    /// Keyed by the object's runtime type. Plans bake in the configuration above, which is why
    /// every configuration call clears this cache.
    /// </summary>
    private readonly ConcurrentDictionary<Type, CloneFn> plans = new ConcurrentDictionary<Type, CloneFn>();

    public DeepCloner AddIgnore(Type type)
    {
        ignore.Add(type);
        plans.Clear();
        return this;
    }

    public DeepCloner AddIgnoreAssignableTo(Type type)
    {
        ignoreAssignable.Add(type);
        plans.Clear();
        return this;
    }

    public DeepCloner ShareField(Type owner, string name)
    {
        sharedFields.Add(Field(owner, name));
        plans.Clear();
        return this;
    }

    public DeepCloner NullField(Type owner, string name)
    {
        nulledFields.Add(Field(owner, name));
        plans.Clear();
        return this;
    }

    /// <summary>
    /// DeclaredOnly means an inherited field must be named with its declaring base type as owner. A
    /// missing field throws ArgumentException when the cloner is configured.
    /// </summary>
    private static FieldInfo Field(Type owner, string name)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        return owner.GetField(name, flags) ?? throw new ArgumentException(owner.Name + " has no field " + name);
    }

    /// <summary>
    /// Each call starts a fresh identity map, so separate clones share nothing; 512 is only the
    /// initial capacity.
    /// </summary>
    public T DeepClone<T>(T source) where T : class => (T)CloneInternal(source, new Dictionary<object, object>(512, ReferenceComparer.Instance));

    public object CloneInternal(object source, Dictionary<object, object> clones)
    {
        if (source == null)
            return null;
        CloneFn plan = PlanFor(source.GetType());
        // Shared objects are returned before the map lookup, so they never enter the map.
        if (plan == Share)
            return source;
        if (clones.TryGetValue(source, out var done))
            return done;
        return plan(this, source, clones);
    }

    /// <summary>
    /// The check and the store are not atomic: concurrent callers can each build a plan for the
    /// same type, and the last store stays.
    /// </summary>
    private CloneFn PlanFor(Type t)
    {
        if (plans.TryGetValue(t, out var plan))
            return plan;
        plan = MakePlan(t);
        plans[t] = plan;
        return plan;
    }

    private bool IsShared(Type t)
    {
        if (IsImmutable(t) || ignore.Contains(t))
            return true;
        foreach (Type candidate in ignoreAssignable)
            if (candidate.IsAssignableFrom(t))
                return true;
        return false;
    }

    /// <summary>
    /// Counts as immutable: primitives, enums, string, decimal, pointers, reflection objects,
    /// reference-free value types, core-library types implementing the non-generic
    /// IEqualityComparer or IComparer, and DeepCloner itself. A struct holding a reference is not
    /// immutable and gets cloned.
    /// </summary>
    private static bool IsImmutable(Type t)
    {
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t.IsPointer)
            return true;
        if (typeof(Type).IsAssignableFrom(t) || typeof(MemberInfo).IsAssignableFrom(t) ||
            typeof(Module).IsAssignableFrom(t) || typeof(Assembly).IsAssignableFrom(t))
            return true;
        if (t.IsValueType)
            return IsPlainValueType(t);
        if (t.Assembly == typeof(object).Assembly)
            if (typeof(IEqualityComparer).IsAssignableFrom(t) || typeof(IComparer).IsAssignableFrom(t))
                return true;
        return t == typeof(DeepCloner);
    }

    /// <summary>
    /// Results are cached per type and shared by all DeepCloner instances.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, bool> PlainValueTypes = new ConcurrentDictionary<Type, bool>();

    // A copy-as-is value type: plain data with no object references.
    private static bool IsPlainValueType(Type t) => PlainValueTypes.GetOrAdd(t, type =>
    {
        if (type.IsPrimitive || type.IsEnum || type == typeof(decimal))
            return true;
        if (!type.IsValueType)
            return false;
        // Checks every instance field recursively. Example: a struct with an int field and a
        // string field is not plain, because string is not a value type.
        foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            if (!IsPlainValueType(f.FieldType))
                return false;
        return true;
    });

    /// <summary>
    /// Order matters: the shared check comes first, so ignoring a delegate, array or collection
    /// type wins over its special plan.
    /// </summary>
    private CloneFn MakePlan(Type t)
    {
        if (IsShared(t))
            return Share;
        if (typeof(Delegate).IsAssignableFrom(t))
            return CloneDelegate;
        if (t.IsArray)
            return CloneArray;
        // Only List, HashSet and Dictionary themselves get collection plans; their subclasses fall
        // through to field copying.
        if (t.IsGenericType)
        {
            Type def = t.GetGenericTypeDefinition();
            Type[] args = t.GetGenericArguments();
            if (def == typeof(List<>))
                return Generic(IsCopyAsIs(args[0]) ? nameof(CloneListAsIs) : nameof(CloneList), args);
            if (def == typeof(HashSet<>))
                return Generic(nameof(CloneHashSet), args);
            if (def == typeof(Dictionary<,>))
                return Generic(nameof(CloneDictionary), args);
        }
        List<FieldInfo> fields = InstanceFields(t);
        // Value types are always cloned by reflection. IL is only emitted for reference types, and
        // a failure there switches this plan and every later one to reflection.
        if (UseEmit && !t.IsValueType)
            try {
                return EmitObjectCloner(t, fields);
            } catch (Exception) { UseEmit = false; }
        return ReflectionObjectCloner(t, fields);
    }

    /// <summary>
    /// Binds a private static generic plan method, closed over the collection's type arguments, as
    /// a CloneFn.
    /// </summary>
    private static CloneFn Generic(string method, Type[] args) =>
        (CloneFn)(Delegate)typeof(DeepCloner).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(args).CreateDelegate(typeof(CloneFn));

    /// <summary>
    /// A reference type must also be sealed, so that the runtime type cannot differ from the
    /// declared one. A field declared as object that holds a string still goes through
    /// CloneInternal, which then shares the string.
    /// </summary>
    private bool IsCopyAsIs(Type declared) =>
        declared.IsValueType ? IsPlainValueType(declared) : declared.IsSealed && IsShared(declared);

    /// <summary>
    /// A field registered with ShareField is copied by reference whatever its type.
    /// </summary>
    private bool IsCopyAsIs(FieldInfo f) => sharedFields.Contains(f) || IsCopyAsIs(f.FieldType);

    /// <summary>
    /// Walks the base chain because GetFields on a type omits the private fields of its bases.
    /// DeclaredOnly keeps each field from being listed twice.
    /// </summary>
    private static List<FieldInfo> InstanceFields(Type t)
    {
        var fields = new List<FieldInfo>();
        for (var o = t; o != null && o != typeof(object); o = o.BaseType)
            fields.AddRange(o.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));
        return fields;
    }

    private CloneFn EmitObjectCloner(Type t, List<FieldInfo> fields)
    {
        // Passing true as the last argument skips visibility checks, so the IL can read and write
        // private and readonly fields.
        var method = new DynamicMethod("DeepClone_" + t.Name, typeof(object),
            new[] { typeof(DeepCloner), typeof(object), typeof(Dictionary<object, object>) }, typeof(DeepCloner).Module, true);
        ILGenerator il = method.GetILGenerator();
        LocalBuilder src = il.DeclareLocal(t), dst = il.DeclareLocal(t);
        il.Emit(OpCodes.Ldarg_1); il.Emit(OpCodes.Castclass, t); il.Emit(OpCodes.Stloc, src);
        il.Emit(OpCodes.Ldtoken, t); il.Emit(OpCodes.Call, GetTypeFromHandle);
        il.Emit(OpCodes.Call, GetUninitialized); il.Emit(OpCodes.Castclass, t); il.Emit(OpCodes.Stloc, dst);
        // Registering before any field is copied lets a field that leads back to the source
        // resolve to this clone.
        il.Emit(OpCodes.Ldarg_2); il.Emit(OpCodes.Ldarg_1); il.Emit(OpCodes.Ldloc, dst); il.Emit(OpCodes.Callvirt, SetItem); // clones[source] = dst
        // Nulled fields emit nothing and keep the default from the uninitialized object.
        foreach (FieldInfo f in fields)
            if (!nulledFields.Contains(f))
            {
                il.Emit(OpCodes.Ldloc, dst);
                if (IsCopyAsIs(f))
                {
                    il.Emit(OpCodes.Ldloc, src); il.Emit(OpCodes.Ldfld, f);
                }
                else
                {
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldloc, src); il.Emit(OpCodes.Ldfld, f);
                    if (f.FieldType.IsValueType) il.Emit(OpCodes.Box, f.FieldType);  // the fallback takes an (object) parameter
                    il.Emit(OpCodes.Ldarg_2);
                    il.Emit(OpCodes.Call, CloneInternalMethod);
                    il.Emit(f.FieldType.IsValueType ? OpCodes.Unbox_Any : OpCodes.Castclass, f.FieldType);
                }
                il.Emit(OpCodes.Stfld, f);
            }
        il.Emit(OpCodes.Ldloc, dst);
        il.Emit(OpCodes.Ret);
        return (CloneFn)method.CreateDelegate(typeof(CloneFn));
    }

    /// <summary>
    /// Sorts the fields once, when the plan is built; the returned closure reuses both lists for
    /// every object of the type.
    /// </summary>
    private CloneFn ReflectionObjectCloner(Type t, List<FieldInfo> fields)
    {
        var copy = new List<FieldInfo>();
        var deep = new List<FieldInfo>();
        foreach (FieldInfo f in fields)
            if (!nulledFields.Contains(f))
                (IsCopyAsIs(f) ? copy : deep).Add(f);

        return (c, source, clones) =>
        {
            object dst = FormatterServices.GetUninitializedObject(t);
            // Registered before the deep fields for the same reason as in the emitted cloner.
            clones[source] = dst;
            foreach (FieldInfo f in copy)
                f.SetValue(dst, f.GetValue(source));
            foreach (FieldInfo f in deep)
                f.SetValue(dst, c.CloneInternal(f.GetValue(source), clones));
            return dst;
        };
    }

    /// <summary>
    /// A multicast delegate is rebuilt from clones of each single delegate. A single delegate is
    /// recreated only when cloning changes its target.
    /// </summary>
    private static object CloneDelegate(DeepCloner c, object source, Dictionary<object, object> clones)
    {
        var d = (Delegate)source;
        Delegate[] list = d.GetInvocationList();
        if (list.Length > 1)
        {
            Delegate combined = null;
            foreach (Delegate o in list)
                combined = Delegate.Combine(combined, (Delegate)c.CloneInternal(o, clones));
            clones[source] = combined;
            return combined;
        }
        object target = d.Target;
        object cloned = target == null ? null : c.CloneInternal(target, clones);
        // Static methods (null target) and delegates whose target is shared keep the original
        // delegate.
        Delegate result = cloned == target ? d : Delegate.CreateDelegate(d.GetType(), cloned, d.Method);
        clones[source] = result;
        return result;
    }

    private static object CloneArray(DeepCloner c, object source, Dictionary<object, object> clones)
    {
        var array = (Array)source;
        Type elementType = array.GetType().GetElementType();
        // When the elements need no cloning, a shallow Array.Clone is enough.
        if (c.IsCopyAsIs(elementType))
        {
            var shared = (Array)array.Clone();
            clones[source] = shared;
            return shared;
        }
        if (array.Rank == 1 && !elementType.IsValueType)
        {
            // array covariance makes the cast valid for any reference element type; Array.Clone would alias the cells
            var src = (object[])(object)array;
            var dst = (object[])(object)Array.CreateInstance(elementType, src.Length);
            clones[source] = dst;
            for (int i = 0; i < src.Length; i++)
                dst[i] = c.CloneInternal(src[i], clones);
            return dst;
        }
        // multi-dimensional array of deep elements, or any array of value-typed elements that hold references
        var lengths = new int[array.Rank];
        for (int i = 0; i < array.Rank; i++)
            lengths[i] = array.GetLength(i);
        Array result = Array.CreateInstance(elementType, lengths);
        clones[source] = result;
        var indices = new int[array.Rank];
        // Turns the linear index into per-dimension indices, with the last dimension changing
        // fastest. Example: with lengths {2,3}, linear index 4 gives 4%3=1, then 1%2=1, so the
        // indices are {1,1}.
        for (int linear = 0; linear < array.Length; linear++)
        {
            int rest = linear;
            for (int d = array.Rank - 1; d >= 0; d--)
            {
                indices[d] = rest % lengths[d];
                rest /= lengths[d];
            }
            result.SetValue(c.CloneInternal(array.GetValue(indices), clones), indices);
        }
        return result;
    }

    /// <summary>
    /// Used when the element type needs no cloning; only the list itself is new.
    /// </summary>
    private static object CloneListAsIs<T>(DeepCloner c, object source, Dictionary<object, object> clones)
    {
        var list = new List<T>((List<T>)source);
        clones[source] = list;
        return list;
    }

    /// <summary>
    /// Registered before filling, so a list that contains itself maps to the new list.
    /// </summary>
    private static object CloneList<T>(DeepCloner c, object source, Dictionary<object, object> clones)
    {
        var original = (List<T>)source;
        var list = new List<T>(original.Count);
        clones[source] = list;
        for (int i = 0; i < original.Count; i++)
            list.Add((T)c.CloneInternal(original[i], clones));
        return list;
    }

    /// <summary>
    /// Keeps the original comparer. Elements are cloned before insertion, so their hashes are
    /// computed on the clones.
    /// </summary>
    private static object CloneHashSet<T>(DeepCloner c, object source, Dictionary<object, object> clones)
    {
        var original = (HashSet<T>)source;
        var set = new HashSet<T>(original.Comparer);
        clones[source] = set;
        foreach (T o in original)
            set.Add((T)c.CloneInternal(o, clones));
        return set;
    }

    private static object CloneDictionary<TKey, TValue>(DeepCloner c, object source, Dictionary<object, object> clones)
    {
        var original = (Dictionary<TKey, TValue>)source;
        var dict = new Dictionary<TKey, TValue>(original.Count, original.Comparer);
        clones[source] = dict;
        foreach (KeyValuePair<TKey, TValue> o in original)
            dict.Add((TKey)c.CloneInternal(o.Key, clones), (TValue)c.CloneInternal(o.Value, clones));
        return dict;
    }

    /// <summary>
    /// Compares by identity, so objects that override Equals or GetHashCode still count as distinct
    /// entries in the map.
    /// </summary>
    private sealed class ReferenceComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();

        public new bool Equals(object x, object y) => x == y;

        public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
    }

    /// <summary>
    /// Every plan takes the cloner, so the static plan methods can recurse through CloneInternal.
    /// </summary>
    private delegate object CloneFn(DeepCloner cloner, object source, Dictionary<object, object> clones);
}
}
