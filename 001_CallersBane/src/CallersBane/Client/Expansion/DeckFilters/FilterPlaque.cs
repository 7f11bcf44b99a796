using System;
using Object = UnityEngine.Object;

namespace CallersBane.Client.Expansion.DeckFilters {
    /// <summary>One active filter as the book shows it: its words and what dismisses it.</summary>
    public sealed class FilterPlaque {
        private readonly Action remove;

        public FilterPlaque(string label, Action remove) {
            Label = label;
            // Runs the action given by whoever built the plaque; this class keeps no state of its
            // own.
            this.remove = remove;
        }

        public string Label { get; }

        /// <summary>Dismisses the filter.</summary>
        public void Remove() => remove();
    }
}
