/*
 * Reflection helpers for collecting instance fields across a class hierarchy, finding types by
 * namespace in this assembly, reading attributes, and turning enumerables into ArrayLists.
 * ToStringBuilder and ClassMapping build on GetDeclaredAndInheritedFields and GetClasses. Also
 * declares a marker attribute and a platform SystemException type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RuntimeException = java.lang.RuntimeException;
using ArrayList = System.Collections.ArrayList;

namespace platform.util {
    public class ReflectionUtil {
        public static System.Reflection.FieldInfo[] GetDeclaredAndInheritedFields(Type type, bool returnFinalFields) {
            List<System.Reflection.FieldInfo> result = new List<System.Reflection.FieldInfo>();
            // The type's own fields come first, then those of each base class in turn, stopping
            // before object. Within each class the fields are in declaration order.
            result.AddRange(GetValidFields(DeclaredFields(type), returnFinalFields));
            for (Type i = type.BaseType; i != null && i != typeof(object); i = i.BaseType)
                result.AddRange(GetValidFields(DeclaredFields(i), returnFinalFields));
            return result.ToArray();
        }

        public static System.Reflection.FieldInfo[] DeclaredFields(Type type) {
            System.Reflection.FieldInfo[] fields = type
                .GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic
                           | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static |
                           System.Reflection.BindingFlags.DeclaredOnly)
                .Where(f => f.Name.IndexOf('<') < 0).ToArray();
            // Sort by metadata token so the fields come in declaration order.
            Array.Sort(fields,
                (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
            return fields;
        }

        public static List<System.Reflection.FieldInfo> GetValidFields(System.Reflection.FieldInfo[] fields,
            bool returnFinalFields) {
            List<System.Reflection.FieldInfo> validFields = new List<System.Reflection.FieldInfo>();
            foreach (System.Reflection.FieldInfo field in fields) {
                // Static fields are always dropped, even though DeclaredFields returns them.
                // Readonly fields are dropped unless returnFinalFields is true.
                if (field.IsStatic) continue;
                if (!returnFinalFields && field.IsInitOnly)
                    continue;
                validFields.Add(field);
            }
            return validFields;
        }

        public static bool ImplementsInterface(Type type, Type interfaceClass) {
            // Also true when the second type is a base class of the first, or the same type, not
            // only when it is an interface.
            return interfaceClass.IsAssignableFrom(type);
        }

        public static T GetAnnotation<T>(Type c) where T : Attribute {
            // Searches inherited attributes too, and gives null when none is applied.
            return (T) Attribute.GetCustomAttribute(c, typeof(T), true);
        }

        public static ICollection<Type> GetClasses(string packageName) {
            List<Type> classes = new List<Type>();
            Type[] allTypes = typeof(ReflectionUtil).Assembly.GetTypes();

            foreach (Type type in allTypes) {
                // Matches the namespace exactly, so sub-namespaces are left out. Only types in the
                // same assembly as ReflectionUtil are seen.
                if (type.Namespace == packageName && !type.Name.StartsWith("<", StringComparison.Ordinal)) {
                    classes.Add(type);
                }
            }
            return classes;
        }

        public static ArrayList IterToList(System.Collections.IEnumerable it) {
            // An ArrayList comes back as the same instance, not a copy, and null gives null. Any
            // other enumerable is copied element by element.
            ArrayList list = it as ArrayList;
            if (list != null)
                return list;
            if (it == null)
                return null;
            list = new System.Collections.ArrayList();
            foreach (object o in it)
                list.Add(o);
            return list;
        }
    }

    /// <summary>
    /// Marker attribute with no members, allowed on any target.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.All)]
    public sealed class StandaloneDeprecatedAttribute : Attribute { }

    public class SystemException : RuntimeException {
        public SystemException(Exception cause) : base(cause) { }

        public SystemException(string message, Exception cause) : base(message, cause) { }

        public SystemException(string message) : base(message) { }
    }
}
