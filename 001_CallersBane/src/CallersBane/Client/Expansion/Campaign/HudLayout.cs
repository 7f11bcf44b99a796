using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>The map's HUD geometry as pure math over an area: the
    /// placement of the bar, the map's controls and the windows over the
    /// map is ordinary rectangle arithmetic.</summary>
    public sealed class HudLayout
    {
        public const float BookIconAspect = 0.9116022f;

        public HudLayout(float width, float height, float offset)
        {
            // The margin, the top strip and the bottom bar, all proportions
            // of the screen like everything below.
            float margin = Mathf.Max(8f, height * 0.012f);
            float top = Mathf.Max(34f, height * 0.055f);
            float bar = Mathf.Max(48f, height * 0.085f);

            Top = new Rect(0, offset, width, top);
            Bar = new Rect(0, height - bar, width, bar);
            // The map is the band between the top strip and the bar, so both must be set before
            // it.
            Map = Rect.MinMaxRect(0, Top.yMax, width, Bar.y);

            float size = Mathf.Max(28f, height * 0.045f);
            // Three square buttons plus one margin of spacing, placed inside the map's lower right
            // corner.
            Zoom = new Rect(Map.xMax - margin - size * 3 - margin, Map.yMax - margin - size, size * 3 + margin, size);

            // Dialogue sits at the map's lower left.
            float panel = Mathf.Min(width * 0.55f, 760f);
            float panelMax = Mathf.Max(96f, height * 0.15f);
            Dialogue = new Rect(Map.x + margin, Map.yMax - margin - panelMax, panel, panelMax);

            // Windows stand over the map: wide enough to read, their height a
            // share of the map so their bottom edges stay clear of the bar.
            float wide = Mathf.Min(width - margin * 4, Mathf.Max(width * 0.72f, 720f));
            // The window's height comes from the map's height, so it ends two margins above the
            // bar.
            float high = Map.height - margin * 4;
            Window = new Rect((width - wide) / 2, Map.y + margin * 2, wide, high);

            // The journal book, twice as wide as tall, as large as its
            // margins allow of the map up to a cap, centred on it.
            float bookWidth = Mathf.Min((Map.width - margin * 8) / 2, Map.height - (size + margin * 2) * 2, 560f);
            Journal = new Rect(Map.center.x - bookWidth, Map.center.y - bookWidth / 2, bookWidth * 2, bookWidth);

            // The journal button at the top strip's right end, shaped like
            // the book icon.
            float side = top - 2;
            // The height is the top strip less one pixel above and below; the width then follows
            // from the icon's aspect.
            JournalButton = new Rect(Top.xMax - margin * 2 - side * BookIconAspect, Top.y + 1, side * BookIconAspect, side);
        }

        public Rect Top { get; }
        public Rect JournalButton { get; }
        public Rect Bar { get; }
        public Rect Map { get; }
        public Rect Zoom { get; }
        public Rect Dialogue { get; }
        public Rect Window { get; }
        public Rect Journal { get; }

        /// <summary>One page of the book, in the same screen space.</summary>
        public Rect JournalPage(bool right)
        {
            Rect frac = right ? RightPageArea : LeftPageArea;

            return new Rect(
                Journal.x + frac.x * Journal.width,
                Journal.y + frac.y * Journal.height,
                frac.width * Journal.width,
                frac.height * Journal.height);
        }

        // The book's two page areas as fractions of the book.
        static readonly Rect LeftPageArea = new Rect(0.068359375f, 0.09375f, 0.3857422f, 0.62109375f);
        static readonly Rect RightPageArea = new Rect(0.546875f, 0.09375f, 0.3857422f, 0.62109375f);

        // The zoom cluster's three square buttons, evenly spaced.
        public Rect ZoomButton(int index)
        {
            float size = Zoom.height;
            // The space left over after three squares is split into the two gaps between them.
            float space = (Zoom.width - size * 3) / 2;

            return new Rect(Zoom.x + index * (size + space), Zoom.y, size, size);
        }

        /// <summary>
        /// Clicks on the zoom cluster are kept off the map even though it lies inside it.
        /// </summary>
        public bool OnMap(Vector2 point) { return Map.Contains(point) && !Zoom.Contains(point); }
    }
}
