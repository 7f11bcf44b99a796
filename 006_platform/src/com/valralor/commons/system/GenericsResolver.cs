/*
 * Finds the concrete classes that a runtime type supplies as type arguments to a given generic
 * base class or interface. The constructor rejects a runtime type that neither derives from nor
 * implements the target. Resolve climbs the base-class chain from the runtime type, and each
 * constructed generic type it passes records its parameter-to-argument pairs in typeMap. The climb
 * stops at the first type whose generic definition is the target; if none is found, the runtime
 * type's interfaces are searched instead. Each type argument of the type found is then followed
 * through typeMap to its final type and reduced with GenericsHelper.GetClass.
 */
using System.Collections.Generic;

namespace com.valralor.commons.system
{
    internal class GenericsResolver
    {
        private readonly System.Type genericSuperClass;
        private readonly System.Type runtimeClass;
        /// <summary>
        /// Keys are generic parameters and values are the arguments supplied for them, which may
        /// themselves be parameters of a subclass. GetBaseType follows these links one after
        /// another.
        /// </summary>
        private readonly Dictionary<System.Type, System.Type> typeMap = new Dictionary<System.Type, System.Type>();

        public GenericsResolver(System.Type genericSuperClass, System.Type runtimeClass)
        {
            if (!IsAssignableFrom(genericSuperClass, runtimeClass))
            {
                throw new System.ArgumentException(
                    string.Format("{0} is not an implementation of {1}", runtimeClass.FullName, genericSuperClass.FullName));
            }
            this.genericSuperClass = genericSuperClass;
            this.runtimeClass = runtimeClass;
        }

        // .NET's IsAssignableFrom is stricter than Java's for generic type
        // definitions (a generic definition is not assignable from its
        // constructed implementers), so accept matching generic definitions too.
        private static bool IsAssignableFrom(System.Type raw, System.Type type)
        {
            if (raw.IsAssignableFrom(type)) return true;
            if (!raw.IsGenericTypeDefinition) return false;
            // This walk starts at type itself, so a runtime type that is itself a constructed form
            // of raw passes.
            for (System.Type t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == raw) return true;
            }
            foreach (System.Type i in type.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == raw) return true;
            }
            return false;
        }

        public List<System.Type> Resolve()
        {
            System.Type typeToResolve = GetTypeToResolve();
            return ResolveTypeParameters(typeToResolve);
        }

        /// <summary>
        /// True only for a closed or partly closed construction such as Base&lt;T_Bar&gt;, never
        /// for a definition such as Base&lt;&gt;.
        /// </summary>
        private static bool IsParameterized(System.Type type)
        {
            return type.IsGenericType && !type.IsGenericTypeDefinition;
        }

        /// <summary>
        /// The parameters of the definition and the arguments of the construction come from the
        /// same generic type, so the two arrays line up by position. Both calls are made before the
        /// map is filled.
        /// </summary>
        private System.Type ResolveParameterized(System.Type type)
        {
            System.Type rawClass = type.GetGenericTypeDefinition();
            System.Type[] typeArguments = type.GetGenericArguments();
            System.Type[] typeParameters = rawClass.GetGenericArguments();
            for (int i = 0; i < typeArguments.Length; i++)
            {
                typeMap[typeParameters[i]] = typeArguments[i];
            }
            return rawClass;
        }

        private System.Type GetTypeToResolve()
        {
            // For class Foo : Bar<string> and class Bar<T> : Base<T>, with Base<> as the target,
            // the first step maps Bar's T to string and moves on to Base<T>. That type matches, so
            // the walk stops.
            System.Type type = runtimeClass;
            System.Type superType;
            do
            {
                superType = GetSuperClass(type);
                type = superType;
            } while (superType != null && !IsOfGenericType(type));

            // A null here means the class chain ran out without matching the target.
            if (type == null)
            {
                // An interface target is found among the interfaces runtimeClass implements,
                // whose arguments the runtime has already substituted along the hierarchy.
                foreach (System.Type i in runtimeClass.GetInterfaces())
                {
                    if (i.IsGenericType && i.GetGenericTypeDefinition() == genericSuperClass)
                    {
                        ResolveParameterized(i);
                        return i;
                    }
                }
                // With no match, the target itself is returned; its own parameters have no entries
                // in typeMap, so GetClass turns each one into null in the result.
                return genericSuperClass;
            }

            return type;
        }

        private System.Type GetSuperClass(System.Type type)
        {
            if (!IsParameterized(type))
            {
                return type.BaseType;
            }

            System.Type superClass;
            // When type is already a construction of the target, it is returned unchanged so that
            // its arguments survive; this matters when runtimeClass is itself the target
            // construction.
            if (!((superClass = ResolveParameterized(type)).Equals(genericSuperClass)))
            {
                return superClass.BaseType;
            }

            return type;
        }

        private List<System.Type> ResolveTypeParameters(System.Type type)
        {
            List<System.Type> types = new List<System.Type>();
            System.Type[] typeParameters = GenericsHelper.GetTypeParameters(type);
            foreach (System.Type typeToResolve in typeParameters)
            {
                // For Base<T_Bar> with T_Bar mapped to string, this yields string.
                System.Type classToResolve = GetBaseClass(typeToResolve);
                types.Add(classToResolve);
            }
            return types;
        }

        private System.Type GetBaseClass(System.Type type)
        {
            return GenericsHelper.GetClass(GetBaseType(type));
        }

        private System.Type GetBaseType(System.Type baseType)
        {
            while (typeMap.ContainsKey(baseType))
            {
                baseType = typeMap[baseType];
            }
            return baseType;
        }

        private bool IsOfGenericType(System.Type type)
        {
            return GenericsHelper.GetClass(type).Equals(genericSuperClass);
        }
    }
}
