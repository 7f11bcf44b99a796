using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CallersBane.Client.Expansion.DeckFilters {
    /// <summary>
    /// The active filters, one per plaque, and a button that clears them all, drawn in the strip
    /// of the book around its scrollbar. Plaques that do not fit are counted in a "+n" plaque.
    /// </summary>
    public sealed class FilterPlaqueBar {
        private const string ClearAll = "Clear all";
        /// <summary>The width of the plaque art's end pieces, in pixels of the art.</summary>
        private const float PlaqueEnd = 18;

        private readonly DeckFilterQuery query;
        private readonly DeckFilterStyles styles;
        private bool interactive;

        public FilterPlaqueBar(DeckFilterQuery query, DeckFilterStyles styles) {
            this.query = query;
            this.styles = styles;
        }

        public void Draw(Rect book, Rect scrollbar, Rect cover) {
            // Over the covering rect the buttons are only painted, never clicked, so clicks there
            // go to the cover.
            interactive = !cover.Contains(Event.current.mousePosition);
            IReadOnlyList<FilterPlaque> plaques = query.Plaques();
            if (plaques.Count == 0) {
                return;
            }
            // Plaques stand twice the scrollbar's height and are centred on it; the gap between
            // them is a quarter of a plaque's height.
            float height = scrollbar.height * 2, gap = height * 0.25f;
            float top = scrollbar.center.y - height / 2;
            styles.SizePlaques(height);

            // The clear button sits at the book's right edge.
            float pad = book.width * 0.035f, width = Width(ClearAll, height, false);
            Rect clear = new Rect(book.xMax - pad - width, top, width, height);
            DrawPlaqueArt(clear);
            if (Button(clear, new GUIContent(ClearAll), styles.PlaqueButton)) {
                // Returns straight away, because the list already fetched no longer matches the
                // query.
                query.ClearFilters();
                return;
            }

            // Two runs: left of the scrollbar, and between the scrollbar and the clear button.
            Span[] runs = {
                    new Span(book.x + pad, scrollbar.x - gap),
                    new Span(scrollbar.xMax + gap, clear.x - gap)
            };
            int drawn = 0;
            for (int r = 0; r < runs.Length; r++) {
                bool last = r == runs.Length - 1;
                float x = runs[r].Start;
                // drawn is carried across both runs, so the second run picks up at the first
                // plaque that didn't fit in the first.
                for (; drawn < plaques.Count; drawn++) {
                    float w = Width(plaques[drawn].Label, height, true);
                    // In the last run, room for the "+n" plaque is kept while plaques remain after this one.
                    float more = last && drawn < plaques.Count - 1 ? Width("+99", height, false) + gap : 0;
                    if (x + w + more > runs[r].End) {
                        break;
                    }
                    DrawPlaque(new Rect(x, top, w, height), plaques[drawn]);
                    x += w + gap;
                }
                // Only the last run shows the count, after the plaques that fitted; for example, 7
                // plaques with 4 drawn shows "+3".
                if (last && drawn < plaques.Count) {
                    string more = "+" + (plaques.Count - drawn);
                    Rect rect = new Rect(x, top, Width(more, height, false), height);
                    DrawPlaqueArt(rect);
                    GUI.Label(rect, more, styles.Plaque);
                }
            }
        }

        /// <summary>
        /// A plaque's width: its text, plus margins and, where it can be closed, room for its close button.
        /// </summary>
        private float Width(string label, float height, bool closable)
            => styles.Plaque.CalcSize(new GUIContent(label)).x + height * (closable ? 1.4f : 0.9f);

        private void DrawPlaque(Rect rect, FilterPlaque plaque) {
            // The close button is 55% of the plaque's height, inset by 30% from the right edge;
            // the text stops short of it.
            float button = rect.height * 0.55f;
            Rect text = new Rect(rect.x + rect.height * 0.3f, rect.y, rect.width - button - rect.height * 0.5f, rect.height);
            DrawPlaqueArt(rect);
            GUI.Label(text, plaque.Label, styles.Plaque);
            Rect close = new Rect(rect.xMax - button - rect.height * 0.3f, rect.center.y - button / 2, button, button);
            if (Button(close, GUIContent.none, styles.Close)) {
                plaque.Remove();
            }
        }

        private void DrawPlaqueArt(Rect rect) {
            Texture2D art = styles.PlaqueArt;
            // Drawn in three pieces so the art's ends keep their shape and only the middle stretches.
            float quarter = PlaqueEnd / art.width, border = Mathf.Min(rect.height * PlaqueEnd / art.height, rect.width / 2);
            GUI.DrawTextureWithTexCoords(new Rect(rect.x, rect.y, border, rect.height), art, new Rect(0, 0, quarter, 1));
            GUI.DrawTextureWithTexCoords(new Rect(rect.x + border, rect.y, rect.width - 2 * border, rect.height), art, new Rect(quarter, 0, 1 - 2 * quarter, 1));
            GUI.DrawTextureWithTexCoords(new Rect(rect.xMax - border, rect.y, border, rect.height), art, new Rect(1 - quarter, 0, quarter, 1));
        }

        private bool Button(Rect rect, GUIContent content, GUIStyle style) {
            if (interactive) {
                return GUI.Button(rect, content, style);
            }
            // Drawn only on repaint; the click is never handled, so the button can't fire.
            if (Event.current.type == EventType.Repaint) {
                style.Draw(rect, content, false, false, false, false);
            }
            return false;
        }

        private sealed class Span {
            public Span(float start, float end) { Start = start; End = end; }
            public float Start { get; }
            public float End { get; }
        }
    }
}
