/*
 * Maps lower-cased simple class names to types, so classes can be looked up by name regardless of
 * case. Classes are registered one at a time or a whole namespace at once, optionally limited to
 * subtypes of a base class. Abstract types and interfaces are skipped.
 */
using System;
using System.Collections.Generic;

namespace platform.util.function {
    public class ClassMapping : IClassProvider {
        private readonly Type baseClass;
        public ClassMapping() : this(null) { }

        private readonly SortedDictionary<string, Type> map =
            new SortedDictionary<string, Type>(StringComparer.Ordinal);

        public ClassMapping(Type baseClass) { this.baseClass = baseClass; }

        public ClassMapping RegisterClassesIn(string package) {
            foreach (Type c in ReflectionUtil.GetClasses(package))
                RegisterClass(c);
            return this;
        }

        public void RegisterClass(Type c) {
            if (baseClass != null && !baseClass.IsAssignableFrom(c)) return;
            if (c.IsAbstract) return;
            string name = c.Name;
            if (name.Length == 0) return;
            string loName = name.ToLowerInvariant();
            bool contains = map.ContainsKey(loName);
            // The new class is stored before the collision check throws, so the later class stays
            // mapped, and RegisterClassesIn stops at that point.
            map[loName] = c;
            if (contains) throw new SystemException("Class name collision: " + c.FullName);
        }

        public Type GetClass(string name) {
            if (!map.TryGetValue(name.ToLowerInvariant(), out Type result)) return null;
            return result;
        }
    }
}
