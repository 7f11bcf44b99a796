using UnityEngine;

namespace CallersBane.Client.Expansion.Tournament
{
    /// <summary>
    /// How a deck-building table is split into the deck area and the sideboard area.
    /// </summary>
    public sealed class TableZones
    {
        /// <summary>The share of the table's width the sideboard takes, at least two and a
        /// half cards and at most half the table.</summary>
        public const float SideboardShare = 0.3f;

        public TableZones(Rect table, Vector2 card)
        {
            // The divide between deck and sideboard. For example, on a 1000-wide table with
            // 100-wide cards, the sideboard takes max(300, 250) = 300, capped at 500, so Line is
            // table.xMax - 300.
            Line = table.xMax - Mathf.Min(
                Mathf.Max(table.width * SideboardShare, card.x * 2.5f),
                table.width * 0.5f);

            // The stacks keep a margin of 0.6 card widths off the line on either side.
            float margin = card.x * 0.6f;
            DeckStacks = new Rect(table.x, table.y, Line - margin - table.x, table.height);
            // The sideboard stacks fill only the lower 70% of the table's height.
            SideboardStacks = new Rect(Line + margin, table.y + table.height * 0.30f, table.xMax - Line - margin, table.height * 0.70f);

            // The frame around the sideboard reaches past the cards drawn at its edges.
            SideboardFrame = Rect.MinMaxRect(
                Line,
                table.y + table.height * 0.10f - card.y * 0.58f,
                table.xMax + card.x * 0.56f,
                table.y + table.height * 0.95f + card.y * 0.62f);
        }

        public float Line { get; }
        public Rect DeckStacks { get; }
        public Rect SideboardStacks { get; }
        public Rect SideboardFrame { get; }

        public bool InSideboard(float x)
        {
            // A point exactly on the line counts as sideboard.
            return x >= Line;
        }
    }
}
