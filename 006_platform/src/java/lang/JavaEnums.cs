using System;
using System.Collections.Generic;

namespace java.lang {

/// <summary>
/// Java enum semantics over .NET enums: toString() (the constant name or a registered override),
/// <c>name()</c>, and Enum.valueOf.
/// </summary>
public static class JavaEnums {

    private static readonly Dictionary<Type, Func<Enum, string>> ToStrings = new Dictionary<Type, Func<Enum, string>>();

    /// <summary>Registers a custom toString for an enum type.</summary>
    public static void RegisterToString<T>(Func<T, string> toString) where T : Enum {
        lock (ToStrings)
            ToStrings[typeof(T)] = e => toString((T)(object)e);
    }

    /// <summary>Java enum default toString (the constant name) or the registered one.</summary>
    public static string ToString(Enum e) {
        var type = e.GetType();
        // An enum nested in a class may rely on that class's static constructor to register its
        // toString.
        if (type.DeclaringType != null)//make sure the declaring type has run its static initializer
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.DeclaringType.TypeHandle);
        // Looks for a sibling type named <Enum>Extensions in the same namespace and assembly.
        var holder = type.Assembly.GetType((type.Namespace == null ? "" : type.Namespace + ".") + type.Name + "Extensions", false);
        if (holder != null)//the extension class may register a toString from its static initializer
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(holder.TypeHandle);
        Func<Enum, string> f;
        lock (ToStrings)
            ToStrings.TryGetValue(type, out f);
        // Without a registration this is the constant name, the same as Name.
        return f != null ? f(e) : e.ToString();
    }

    /// <summary>Java <c>Enum.name()</c></summary>
    public static string Name(Enum e) => e.ToString();

    public static T ValueOf<T>(string name) where T : struct, Enum {
        if (name == null)
            throw new ArgumentNullException(nameof(name), "Name is null");
        // An exact, case-sensitive name match, unlike Enum.Parse which also takes numbers and
        // comma lists.
        foreach (var n in Enum.GetNames(typeof(T)))
            if (n == name)
                return (T)Enum.Parse(typeof(T), n);
        throw new ArgumentException("No enum constant " + typeof(T).FullName + "." + name);
    }
}

}
