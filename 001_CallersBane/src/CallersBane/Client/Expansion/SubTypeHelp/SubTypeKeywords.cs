using System;
using System.Collections.Generic;

namespace CallersBane.Client.Expansion.SubTypeHelp
{
    /// <summary>
    /// The keyword boxes shown for a scroll's sub types — which are not all in the game's own
    /// keyword list, and so carry no help of their own. Pure, so that it is testable away from
    /// the renderer.
    /// </summary>
    public static class SubTypeKeywords
    {
        public static List<KeywordDescription> For(string cardName, string subTypes, Func<string, MappedString> explain)
        {
            var boxes = new List<KeywordDescription>();
            // A null list gives no boxes; sub types are separated by commas and trimmed.
            foreach (string given in (subTypes ?? string.Empty).Split(','))
            {
                string word = given.Trim();
                // Blank entries and a sub type that is the card's own name, in any case, are
                // skipped.
                if (word.Length == 0 || string.Equals(word, cardName, StringComparison.OrdinalIgnoreCase)) continue;
                var mapped = explain(word);
                // Words with no explanation get no box.
                if (mapped != null) boxes.Add(KeywordDescription.fromWord(word, mapped.value));
            }
            return boxes;
        }
    }
}
