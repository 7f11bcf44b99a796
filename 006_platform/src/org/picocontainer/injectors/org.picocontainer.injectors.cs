/*
 * Supplies the parts for factory-style components. InjectInto carries the implementation type and
 * key of the component being built, which constructor injection passes as the into argument.
 * FactoryInjector<T> is an adapter keyed by typeof(T) whose typed instance method backs the
 * untyped interface call.
 */
using System;

namespace org.picocontainer.injectors {
    public sealed class InjectInto {
        private readonly Type intoClass;
        private readonly object intoKey;

        public InjectInto(Type intoClass, object intoKey) {
            this.intoClass = intoClass;
            this.intoKey = intoKey;
        }

        public Type GetIntoClass() {
            return intoClass;
        }

        public object GetIntoKey() {
            return intoKey;
        }
    }

    public abstract class FactoryInjector<T> : ComponentAdapter {
        public abstract T GetComponentInstance(PicoContainer container, object into);

        public virtual object GetComponentKey() {
            return typeof(T);
        }

        /// <summary>
        /// True when T can stand in for the requested type, e.g. T = List&lt;int&gt; provides
        /// IEnumerable&lt;int&gt;.
        /// </summary>
        public virtual bool Provides(Type requested) {
            return requested.IsAssignableFrom(typeof(T));
        }

        object ComponentAdapter.GetComponentInstance(PicoContainer container, object into) {
            return GetComponentInstance(container, into);
        }
    }
}
