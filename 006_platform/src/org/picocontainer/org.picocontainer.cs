/*
 * Keeps a registry of component adapters and hands out instances on request. Registrations go
 * through AddAdapterInternal into both an ordered list and a key dictionary under one lock.
 * Lookups try the exact key first and then, for Type keys, any single adapter that provides the
 * type. ConstructorInjector builds objects by reflection and resolves each constructor argument
 * back through the container, so building one component can recursively build others. As sets a
 * one-shot caching flag that the next AddComponent consumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.picocontainer.injectors;

namespace org.picocontainer {
    public class DefaultPicoContainer : MutablePicoContainer {
        /// <summary>
        /// Holds adapters in registration order for type scans and GetComponents, and is kept in
        /// step with keyToAdapter under sync.
        /// </summary>
        private readonly List<ComponentAdapter> adapters = new List<ComponentAdapter>();
        private readonly Dictionary<object, ComponentAdapter> keyToAdapter = new Dictionary<object, ComponentAdapter>();
        private readonly object sync = new object();
        /// <summary>
        /// Set by As and cleared by the next AddComponent or AddAdapter, so caching applies at most
        /// to the next registration.
        /// </summary>
        private bool nextCached;

        protected Dictionary<object, ComponentAdapter> GetComponentKeyToAdapterCache() {
            return keyToAdapter;
        }

        public MutablePicoContainer As(params Characteristics.Property[] properties) {
            nextCached = properties.Contains(Characteristics.CACHE);
            return this;
        }

        public MutablePicoContainer AddComponent(object implOrInstance) {
            // A Type is registered under itself, and any other object under its runtime type. A
            // null argument throws NullReferenceException from GetType.
            object key = implOrInstance is Type t ? t : implOrInstance.GetType();
            return AddComponent(key, implOrInstance);
        }

        public MutablePicoContainer AddComponent(object key, object implOrInstance, params Parameter[] parameters) {
            bool cached = nextCached;
            nextCached = false;
            // Types get a constructor-injecting adapter, cached if As(CACHE) came just before.
            // Other objects are returned as they are by an instance adapter.
            ComponentAdapter adapter = implOrInstance is Type t
                ? (ComponentAdapter) new ConstructorInjector(key, t, cached, false)
                : new InstanceAdapter(key, implOrInstance);
            return AddAdapterInternal(adapter);
        }

        public MutablePicoContainer AddAdapter(ComponentAdapter componentAdapter) {
            nextCached = false;
            return AddAdapterInternal(componentAdapter);
        }

        protected virtual MutablePicoContainer AddAdapterInternal(ComponentAdapter componentAdapter) {
            lock (sync) {
                object key = componentAdapter.GetComponentKey();
                // Keys are unique: a second registration with an equal key throws and leaves both
                // collections unchanged.
                if (keyToAdapter.ContainsKey(key))
                    throw new PicoException("Duplicate Keys not allowed. Duplicate for '" + key + "'");

                keyToAdapter[key] = componentAdapter;
                adapters.Add(componentAdapter);
            }

            return this;
        }

        protected void RemoveAdapter(object key) {
            lock (sync) {
                if (keyToAdapter.TryGetValue(key, out ComponentAdapter adapter)) {
                    keyToAdapter.Remove(key);
                    adapters.Remove(adapter);
                }
            }
        }

        public T GetComponent<T>() {
            return (T) GetComponent(typeof(T));
        }

        public object GetComponent(object componentKeyOrType) {
            return GetComponent(componentKeyOrType, null);
        }

        internal object GetComponent(object componentKeyOrType, object into) {
            ComponentAdapter adapter;
            lock (sync) {
                // An exact key match wins even if other adapters also provide the type, and only a
                // missed Type key falls back to scanning. A missed non-Type key gives null.
                if (!keyToAdapter.TryGetValue(componentKeyOrType, out adapter) && componentKeyOrType is Type t) {
                    List<ComponentAdapter> matches = adapters.Where(a => a.Provides(t)).ToList();
                    // Two or more providers throw, listing their keys, rather than one being
                    // chosen by order.
                    if (matches.Count > 1)
                        throw new PicoException("Ambiguous component resolution for " + t + ": " +
                                                string.Join(", ", matches.Select(f => f.GetComponentKey())));
                    adapter = matches.FirstOrDefault();
                }
            }

            if (adapter == null)
                return null;

            // Called outside sync, so building can re-enter the container for its dependencies
            // without holding the registry lock during construction.
            return adapter.GetComponentInstance(this, into);
        }

        /// <summary>
        /// Only tests that something matches. Several providers still pass here, and GetComponent
        /// would then throw as ambiguous.
        /// </summary>
        internal bool CanResolve(Type t) {
            lock (sync) {
                return keyToAdapter.ContainsKey(t) || adapters.Any(a => a.Provides(t));
            }
        }

        /// <summary>
        /// Copies the list under the lock, then asks each adapter for an instance outside it, in
        /// registration order. Non-cached constructor adapters build new objects here, and null
        /// results are dropped.
        /// </summary>
        public List<object> GetComponents() {
            List<ComponentAdapter> snapshot;
            lock (sync) {
                snapshot = new List<ComponentAdapter>(adapters);
            }

            List<object> components = new List<object>();
            foreach (ComponentAdapter adapter in snapshot) {
                object instance = adapter.GetComponentInstance(this, null);
                if (instance != null)
                    components.Add(instance);
            }

            return components;
        }

        private sealed class InstanceAdapter : ComponentAdapter {
            private readonly object key;
            private readonly object instance;

            public InstanceAdapter(object key, object instance) {
                this.key = key;
                this.instance = instance;
            }

            public object GetComponentKey() {
                return key;
            }

            /// <summary>
            /// Matches on the stored object's runtime type, so a base class or an interface it
            /// implements also resolves to it.
            /// </summary>
            public bool Provides(Type requested) {
                return requested.IsInstanceOfType(instance);
            }

            public object GetComponentInstance(PicoContainer container, object into) {
                return instance;
            }
        }

        private sealed class ConstructorInjector : ComponentAdapter {
            private readonly object key;
            private readonly Type implementation;
            private readonly bool cached;
            private readonly bool defaultConstructor;
            private object instance;
            /// <summary>
            /// True while this adapter is building. The lock is reentrant, so a dependency cycle on
            /// the same thread comes back here and throws instead of recursing forever.
            /// </summary>
            private bool building;

            public ConstructorInjector(object key, Type implementation, bool cached, bool defaultConstructor) {
                this.key = key;
                this.implementation = implementation;
                this.cached = cached;
                this.defaultConstructor = defaultConstructor;
            }

            public object GetComponentKey() {
                return key;
            }

            public bool Provides(Type requested) {
                return requested.IsAssignableFrom(implementation);
            }

            public object GetComponentInstance(PicoContainer container, object into) {
                lock (this) {
                    if (cached && instance != null)
                        return instance;

                    if (building)
                        throw new PicoException("Cyclic dependency while building " + implementation);

                    building = true;
                    try {
                        // Requires a DefaultPicoContainer, since Build uses its internal
                        // CanResolve and GetComponent. The finally clears building even when
                        // construction throws, so a later call can try again.
                        object result = Build((DefaultPicoContainer) container);
                        if (cached)
                            instance = result;

                        return result;
                    } finally {
                        building = false;
                    }
                }
            }

            private object Build(DefaultPicoContainer container) {
                // Tries the constructor with the most parameters first. With (A, B) and (A), where
                // only A is registered, (A, B) is skipped and (A) is used. A parameterless
                // constructor can always be satisfied.
                System.Reflection.ConstructorInfo[] constructors = implementation
                    .GetConstructors(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                    .OrderByDescending(c => c.GetParameters().Length)
                    .ToArray();

                if (defaultConstructor)
                    constructors = constructors.Where(c => c.GetParameters().Length == 0).ToArray();

                foreach (System.Reflection.ConstructorInfo constructor in constructors) {
                    System.Reflection.ParameterInfo[] parameters = constructor.GetParameters();
                    // Each argument is resolved by parameter type, with an InjectInto naming this
                    // implementation and key as the into value.
                    if (parameters.All(p => container.CanResolve(p.ParameterType))) {
                        object[] args = new object[parameters.Length];
                        for (int i = 0; i < parameters.Length; i++)
                            args[i] = container.GetComponent(parameters[i].ParameterType,
                                new InjectInto(implementation, key));

                        try {
                            return constructor.Invoke(args);
                        } catch (System.Reflection.TargetInvocationException e) {
                            // Unwraps the reflection wrapper so that the constructor's own
                            // exception becomes the inner exception.
                            throw new PicoException("Could not instantiate " + implementation, e.InnerException);
                        }
                    }
                }

                throw new PicoException(implementation +
                                        " has unsatisfied dependencies (no constructor can be satisfied)");
            }
        }
    }
}
