/*
 * Indexes entities by the string form of their id, got by calling a method named Id on each entity
 * through reflection. A later entity with the same id replaces an earlier one. Lookups must pass
 * the id as a string, for example "42" for id 42.
 */
using System.Collections.Generic;

namespace platform.util {
    using JString = java.lang.JString;

    public class EntityMap<T> where T : class {
        private readonly java.util.JavaHashMap<string, T> map = new java.util.JavaHashMap<string, T>();

        private EntityMap(IEnumerable<T> entities) {
            foreach (T entity in entities) {
                object id = entity.GetType().GetMethod("Id").Invoke(entity, null);
                map.Put(JString.ValueOf(id), entity);
            }
        }

        public static EntityMap<T> Create(IEnumerable<T> entities) {
            return new EntityMap<T>(entities);
        }

        public T Get(string id) {
            return map.Get(id);
        }
    }
}
