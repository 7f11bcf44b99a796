using System;
using Object = UnityEngine.Object;

namespace CallersBane.Client.Expansion.DeckFilters {
    /// <summary>
    /// A filter over small whole numbers, chosen by number button. Choosing a number selects it;
    /// choosing it again widens it to "or more" where the filter widens, and otherwise clears it.
    /// The top button selects the top number, as "or more" where the filter says so, and clears
    /// it when chosen again.
    /// </summary>
    public sealed class NumberFilter {
        /// <summary>
        /// Chooses whether a second click on a number widens it to "or more" or clears it.
        /// </summary>
        private readonly bool widensOnSecondClick;

        public NumberFilter(string key, string name, int first, int top, bool topIsOrMore, bool widensOnSecondClick) {
            Key = key;
            Name = name;
            First = first;
            Top = top;
            TopIsOrMore = topIsOrMore;
            this.widensOnSecondClick = widensOnSecondClick;
        }

        public string Key { get; }
        public string Name { get; }
        public int First { get; }
        public int Top { get; }
        public bool TopIsOrMore { get; }

        public int? Value { get; private set; }

        public bool OrMore { get; private set; }

        public bool IsSet => Value.HasValue;

        /// <summary>The search term for the chosen value, or null where none is chosen.</summary>
        public string Term => IsSet ? Key + ":" + Describe() : null;

        /// <summary>Chooses <paramref name="number"/>, widening on the second choice if it widens.</summary>
        public void Click(int number) {
            // Any number at or above Top acts as the top button; clicking it while Top is already
            // chosen clears it, whether or not it is "or more".
            if (number >= Top) {
                if (Value == Top) {
                    Clear();
                } else {
                    Set(Top, TopIsOrMore);
                }
                return;
            }
            // A third click on a widened number clears it: Set, then OrMore, then Clear.
            if (Value != number) {
                Set(number, false);
            } else if (widensOnSecondClick && !OrMore) {
                OrMore = true;
            } else {
                Clear();
            }
        }

        public bool IsSelected(int number) => Value == number;

        public void Clear() {
            Value = null;
            OrMore = false;
        }

        /// <summary>
        /// For example, Value 3 with OrMore gives "3+", so Term gives "key:3+".
        /// </summary>
        public string Describe() => IsSet ? Value + (OrMore ? "+" : string.Empty) : string.Empty;

        private void Set(int number, bool orMore) {
            Value = number;
            OrMore = orMore;
        }
    }
}
