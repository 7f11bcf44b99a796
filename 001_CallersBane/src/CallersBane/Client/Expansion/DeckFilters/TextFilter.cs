using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Client.Expansion.DeckFilters {
    /// <summary>
    /// A filter on typed text, spelt out as the key repeated once per word of what was typed:
    /// key:a key:b.
    /// </summary>
    public sealed class TextFilter {
        /// <summary>
        /// Colons split words too, so a typed "a:b" can't slip an extra key into a term.
        /// </summary>
        private static readonly char[] Separators = { ' ', '\t', ':' };

        public TextFilter(string key, string name) {
            Key = key;
            Name = name;
        }

        public string Key { get; }
        public string Name { get; }

        public string Text { get; set; } = string.Empty;

        /// <summary>The words of Text.</summary>
        public IReadOnlyList<string> Words => SplitWords(Text);

        public bool IsSet => Words.Count > 0;

        /// <summary>One term per word: <c>key:word</c>.</summary>
        public IEnumerable<string> Terms => Words.Select(word => Key + ":" + word);

        /// <summary>Removes one word from Text.</summary>
        public void RemoveWord(string word) => Text = string.Join(" ", Words.Where(w => w != word));

        public void Clear() => Text = string.Empty;

        /// <summary>
        /// The words of a typed text, split on spaces, tabs and colons.
        /// </summary>
        public static IReadOnlyList<string> SplitWords(string text)
            => (text ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
    }
}
