using System;
using Object = UnityEngine.Object;

namespace CallersBane.Client.Expansion.DeckFilters {
    /// <summary>
    /// A deck builder's filters: the query they make up, the picker panel that sets them and the
    /// plaques that show them. The styles and views are created on first draw.
    /// </summary>
    public sealed class DeckSearch {
        private DeckFilterStyles styles;
        private DeckFilterPanel panel;
        private FilterPlaqueBar plaques;

        public DeckFilterQuery Query { get; } = new DeckFilterQuery();

        public string SearchString => Query.ToSearchString();

        /// <summary>
        /// Draws the filter picker next to <paramref name="anchor"/>.
        /// </summary>
        public UnityEngine.Rect DrawPanel(UnityEngine.Rect anchor) {
            // Builds the styles and views on first use, so nothing is loaded before the GUI first
            // draws.
            Load();
            return panel.Draw(anchor);
        }

        /// <summary>
        /// Draws the active filters' plaques beside the book's scrollbar.
        /// </summary>
        public void DrawPlaques(UnityEngine.Rect book, UnityEngine.Rect scrollbar, UnityEngine.Rect cover) {
            Load();
            plaques.Draw(book, scrollbar, cover);
        }

        /// <summary>
        /// Checking styles alone is enough, because all three fields are set together.
        /// </summary>
        private void Load() {
            if (styles != null) {
                return;
            }
            styles = new DeckFilterStyles();
            // The panel and the plaques share one query, so a change made in either shows in the
            // other.
            panel = new DeckFilterPanel(Query, styles);
            plaques = new FilterPlaqueBar(Query, styles);
        }
    }
}
