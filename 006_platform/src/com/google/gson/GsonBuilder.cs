using System;
using System.Collections.Generic;

namespace com.google.gson {
    /// <summary>
    /// Configures Gson instances with custom settings.
    /// </summary>
    public sealed class GsonBuilder {
        private readonly List<KeyValuePair<Type, object>> exact =
            new List<KeyValuePair<Type, object>>();
        private readonly List<KeyValuePair<Type, object>> hierarchy =
            new List<KeyValuePair<Type, object>>();
        private readonly List<ExclusionStrategy> strategies =
            new List<ExclusionStrategy>();
        /// <summary>
        /// HTML escaping is on and null fields are omitted unless the matching method is called.
        /// </summary>
        private bool htmlSafe = true;
        private bool serializeNulls = false;

        /// <summary>
        /// Configures Gson to not escape HTML characters during JSON outputs.
        /// </summary>
        /// <returns>builder</returns>
        public GsonBuilder DisableHtmlEscaping() {
            htmlSafe = false;
            return this;
        }

        /// <summary>
        /// Configures Gson to serialize null fields in JSON output.
        /// </summary>
        public GsonBuilder SerializeNulls() {
            serializeNulls = true;
            return this;
        }

        /// <summary>
        /// Configures Gson to apply the passed in exclusion strategies during both
        /// serialization and deserialization.
        /// </summary>
        public GsonBuilder SetExclusionStrategies(params ExclusionStrategy[] s) {
            // Strategies accumulate across calls rather than replacing earlier ones; a null array
            // from a direct null argument would throw here.
            strategies.AddRange(s);
            return this;
        }

        /// <summary>
        /// Configures Gson for custom serialization or deserialization.
        /// </summary>
        public GsonBuilder RegisterTypeAdapter(Type type, object typeAdapter) {
            // Duplicates are kept, not replaced; a second adapter for the same type is added
            // alongside the first.
            exact.Add(new KeyValuePair<Type, object>(type, typeAdapter));
            return this;
        }

        /// <summary>
        /// Configures Gson for custom serialization or deserialization for an inheritance type hierarchy.
        /// </summary>
        public GsonBuilder RegisterTypeHierarchyAdapter(Type baseType, object typeAdapter) {
            hierarchy.Add(new KeyValuePair<Type, object>(baseType, typeAdapter));
            return this;
        }

        /// <summary>
        /// Returns Gson with all the configured options
        /// </summary>
        public Gson Create() {
            // Copies are passed so later calls on this builder do not change a Gson already
            // created.
            List<KeyValuePair<Type, object>> e =
                new List<KeyValuePair<Type, object>>(exact);
            // The exact-type list is handed over newest-first, so the most recent registration for
            // a type comes before earlier ones; the hierarchy list keeps registration order.
            e.Reverse();
            return new Gson(e, new List<KeyValuePair<Type, object>>(hierarchy),
                new List<ExclusionStrategy>(strategies), serializeNulls, htmlSafe);
        }
    }
}
