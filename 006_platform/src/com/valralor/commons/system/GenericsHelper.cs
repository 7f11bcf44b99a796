using java.lang;
using com.valralor.commons.system.collections;
using System.Collections.Generic;

namespace com.valralor.commons.system
{
    public sealed class GenericsHelper
    {
        private static readonly System.Type[] EMPTY_TYPE_ARRAY = new System.Type[0];

        /// <summary>
        /// Uses the last generic base found walking up from runtimeClass's parent. If none is
        /// found, runtimeClass itself is resolved.
        /// </summary>
        public static List<System.Type> GetParameterizedClasses(System.Type runtimeClass)
        {
            List<System.Type> types = GetGenericSuperclasses(runtimeClass);
            System.Type genericSuperClass = com.valralor.commons.system.collections.IterableHelper.GetLast(types);
            if (genericSuperClass == null)
            {
                genericSuperClass = runtimeClass;
            }
            return GetParameterizedClasses(genericSuperClass, runtimeClass);
        }

        public static List<System.Type> GetParameterizedClasses(System.Type genericSuperClass, System.Type runtimeClass)
        {
            return new GenericsResolver(genericSuperClass, runtimeClass).Resolve();
        }

        /**
      * <p>Walk the type hierarchy of the specified class until a generic class is found.</p>
      * <p>This method addresses the case where the Object passed to be resolved does not extend
      * a generic type, but a sub class of that type. The generic types for resolution must be
      * found from the extended class.</p>
      *
      * @param runtimeClass Class we are resolving the generic type
      *
      * @return List of classes encountered along the way
      */
        public static List<System.Type> GetGenericSuperclasses(System.Type runtimeClass)
        {
            List<System.Type> types = new List<System.Type>();

            // Starts at the parent, so runtimeClass is never listed. GetClass turns constructed
            // bases into definitions: for class A : B<int>, the list holds B<>.
            System.Type type = GetClass(runtimeClass.BaseType);
            System.Type superOfType;
            do
            {
                if (GetTypeParameters(type).Length > 0)
                {
                    types.Add(type);
                }
                superOfType = GetClass(type.BaseType);
                type = superOfType;
            } while (superOfType != null && !type.Equals(typeof(object)));

            return types;
        }

        /**
     * <p>Get the class of a type.</p>
     *
     * <p>Arrays of generic types resolve to an array of the element's class, constructed
     * generic types to their generic definition; null is returned for a null type or a
     * generic parameter.</p>
     *
     * @param type Type to get the class from.
     * @return A Class object or null.
     */
        public static System.Type GetClass(System.Type type)
        {
            // Generic parameters such as T have no class and give null.
            if (type == null || type.IsGenericParameter)
            {
                return null;
            }

            // class with a generic array
            if (type.IsArray && IsGenericArray(type))
            {
                // List<int>[] gives List<>[]; T[] gives null because T has no class.
                return GetArrayClass(type);
            }

            // handle Nullable types - they are the same as raw types
            if (System.Nullable.GetUnderlyingType(type) != null)
            {
                // Nullable<T> is returned as is rather than reduced to Nullable<>.
                return type;
            }

            //Generic type declarations ex: List<String>
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                // List<string> becomes List<>.
                return GetClass(type.GetGenericTypeDefinition());
            }
            // native class, generic definition and anything else is returned as is
            return type;
        }

        private static bool IsGenericArray(System.Type type)
        {
            System.Type componentType = type.GetElementType();
            return componentType.IsGenericParameter || (componentType.IsGenericType && !componentType.IsGenericTypeDefinition);
        }

        public static System.Type GetArrayClass(System.Type type)
        {
            if (type.IsArray && IsGenericArray(type))
            {
                System.Type componentClass;
                if ((componentClass = GetClass(type.GetElementType())) != null)
                {
                    return componentClass.MakeArrayType();
                }
            }
            return null;
        }

        /// <summary>
        /// A definition yields its parameters (T) and a constructed type yields its arguments. Null
        /// or non-generic input gets the shared empty array, which callers must not change.
        /// </summary>
        public static System.Type[] GetTypeParameters(System.Type type)
        {
            if (type != null && type.IsGenericType)
            {
                System.Type[] genericTypes = type.GetGenericArguments();
                return genericTypes;
            }
            else
            {
                return EMPTY_TYPE_ARRAY;
            }
        }

        /// <summary>
        /// Generic parameters come out as null entries, so the list always has one entry per
        /// parameter.
        /// </summary>
        public static List<System.Type> GetTypeParametersAsClasses(System.Type type)
        {
            List<System.Type> classes = new List<System.Type>();
            System.Type[] types = GetTypeParameters(type);
            foreach (System.Type typeToResolve in types)
            {
                System.Type classToResolve = GetClass(typeToResolve);
                classes.Add(classToResolve);
            }
            return classes;
        }
    }
}
