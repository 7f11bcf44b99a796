/*
 * A scrolling list of the road's deck with a card preview beside it, opened either to view or to
 * pick a scroll. Draw rereads the counts from the model on every call. In a pick with an upgrade
 * function it shows only scrolls that have an upgrade, with an arrow to what each becomes and a
 * note counting the rest. Hovering a row sets the previewed id, which DrawPreview hands to the
 * showcase on repaint. Clicking a row in a pick closes the list before running the callback. Close
 * and Release both call the showcase's Release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    internal sealed class DeckList
    {
        private readonly PanelStyles styles;
        private readonly ScrollShowcase preview = new ScrollShowcase(20);

        private Action<int> onPick;
        private Func<int, int> becomes;
        private string heading;
        private Vector2 scroll;
        /// <summary>
        /// The hovered card id. 0 means none, and Draw then fills it with the first shown row.
        /// </summary>
        private int previewed;

        // A window over this one; the preview does not take input while it is set.
        public bool Covered { get; set; }

        public DeckList(PanelStyles styles)
        {
            this.styles = styles;
        }

        public bool Open { get; private set; }

        public void View(string why)
        {
            // Ignored while open, so a view never replaces an open pick; opening a view clears any
            // earlier callback and upgrade function.
            if (Open) return;
            Open = true;
            onPick = null;
            becomes = null;
            heading = why;
        }

        // kinOf names the upgraded copy a scroll becomes, or 0 where it has none.
        public void Pick(string why, Action<int> picked, Func<int, int> kinOf = null)
        {
            // Unlike View, a pick replaces whatever is open.
            Open = true;
            onPick = picked;
            becomes = kinOf;
            heading = why;
        }

        public void Close()
        {
            Open = false;
            // Resetting to 0 lets the next opening preview its first row again.
            previewed = 0;
            preview.Release();
            onPick = null;
            becomes = null;
        }

        public void Release()
        {
            preview.Release();
        }

        public void Draw(Rect area, CampaignModel model)
        {
            List<KeyValuePair<int, int>> counts = model.DeckCounts();
            int size = model.Road?.deck?.Length ?? 0;
            float top = area.y + styles.SectionHeading(area, heading + "  (" + size + " scrolls)");
            float line = PanelStyles.RowHeight;
            // Room for one card, or for two where a pick shows what each scroll becomes.
            float previewWidth = Mathf.Min(area.width * 0.42f, (area.yMax - top) * 0.593f * (becomes == null ? 1f : 2f) + 20f);

            // Example: with 500 of height below the heading, the preview reserves 316.5 for one
            // card or 613 for two, capped at 42 percent of the width. The list takes what remains.
            Rect list = new Rect(area.x, top, area.width - previewWidth, area.yMax - top);
            // In a pick with an upgrade function, scrolls without an upgrade are left out and only
            // counted.
            List<KeyValuePair<int, int>> shown = becomes == null ? counts : counts.Where(c => becomes(c.Key) != 0).ToList();
            int hidden = counts.Count - shown.Count;

            if (previewed == 0 && shown.Count > 0) previewed = shown[0].Key;

            float rowWidth = list.width - 20f;
            // The content height adds one row for the hidden-scrolls note.
            scroll = GUI.BeginScrollView(list, scroll, new Rect(0f, 0f, rowWidth, line * (shown.Count + (hidden > 0 ? 1 : 0))));
            for (int at = 0; at < shown.Count; at++)
            {
                Rect row = new Rect(0f, line * at, rowWidth, line - 2f);
                int id = shown[at].Key;
                // 0 means no arrow on this row.
                int kind = becomes == null ? 0 : becomes(id);
                string label = CardFace.Name(id) + (shown[at].Value > 1 ? "  ×" + shown[at].Value : "");
                // Pick rows leave out the cost line to make room for the upgrade.
                string text = becomes == null ? label + "      " + CardFace.Line(id) : label;
                GUIContent content = new GUIContent(text, CardFace.Gem(id));
                bool clicked = GUI.Button(row, content, styles.Row);
                if (kind != 0)
                {
                    // An arrow and the copy the scroll becomes, on the same row.
                    float icon = row.height * 0.8f;
                    float at_x = row.x + row.width * 0.48f;
                    PanelStyles.Icon(new Rect(at_x, row.center.y - icon * 0.25f, icon, icon * 0.5f), "tutorial/Tutorial_arrow_noglow");
                    GUI.Label(new Rect(at_x + icon * 1.3f, row.y, row.xMax - at_x - icon * 1.3f, row.height), new GUIContent(CardFace.Name(kind), CardFace.Gem(kind)), styles.Small);
                }
                // Inside the scroll view, mousePosition is in content coordinates, so it compares
                // directly with the row.
                if (row.Contains(Event.current.mousePosition)) previewed = id;
                if (!clicked || onPick == null) continue;

                // The callback is saved before Close clears it. Closing first means a callback
                // that opens a new pick is not shut by this one.
                Action<int> picked = onPick;
                Close();
                picked(id);
            }
            // Placed below the last shown row. Example: 3 hidden scrolls give "3 more are as
            // strong as their kind gets.".
            if (hidden > 0)
                GUI.Label(new Rect(styles.Row.padding.left, line * shown.Count, rowWidth, line), hidden + (hidden == 1 ? " more is as strong as its kind gets." : " more are as strong as their kind gets."), styles.Dim);
            GUI.EndScrollView();

            DrawPreview(new Rect(list.xMax + 20f, top, previewWidth - 20f, area.yMax - top));
        }

        // The previewed scroll, and beside it the copy it becomes where there is one.
        private void DrawPreview(Rect shelf)
        {
            // Only in a pick does a previewed scroll with an upgrade get a second card beside it.
            int second = becomes == null || previewed == 0 ? 0 : becomes(previewed);
            int[] faces = previewed == 0 ? new int[0] : second != 0 ? new[] { previewed, second } : new[] { previewed };
            const float Step = 10f;
            // Cards share the width with 10-pixel gaps and keep a width of 0.593 times their
            // height. Example: a shelf 400 wide and 500 high with two cards gives the smaller of
            // 195 and 296.5, so 195 wide and about 328.8 high.
            float size = Mathf.Min((shelf.width - Step * (faces.Length - 1)) / Mathf.Max(1, faces.Length), shelf.height * 0.593f);
            Rect[] at = new Rect[faces.Length];
            for (int i = 0; i < faces.Length; i++)
            {
                at[i] = new Rect(shelf.x + i * (size + Step), shelf.y, size, size / 0.593f);
                // A type this client does not know is drawn from its id alone.
                if (CardFace.Type(faces[i]) == null) CardFace.Draw(at[i], faces[i], styles);
            }

            // The showcase is updated only in the repaint event, not during layout or input
            // events.
            if (Event.current.type == EventType.Repaint) preview.Show(faces, at, !Covered);
        }
    }
}
