using UnityEngine;

namespace CallersBane.Client.Expansion.TimeBank
{
    /// <summary>
    /// Where the time bank is drawn, by the size of the screen, so that it is testable away from
    /// the Unity components.
    /// </summary>
    public static class TimeBankLayout
    {
        /// <summary>How much of a plaque the symbol takes, along its height.</summary>
        private const float IconShare = 0.8f;

        /// <summary>How the symbol's picture is cropped, so that it keeps its proportions.</summary>
        private const float IconAspect = 0.7f;

        /// <summary>The clock's digits and its face, in the picture's own proportions.</summary>
        public static Rect ClockBox(float width, float height)
        {
            // The clock is 8% of the screen's height, its width kept to the picture's 164 by 88
            // ratio.
            float h = height * 0.08f;
            float w = h * 164f / 88f;
            return new Rect(width / 2f - w / 2f, height * 0.01f, w, h);
        }

        /// <summary>What the clock is set against while the bank is being spent.</summary>
        public static Rect Glow(float width, float height)
        {
            Rect box = ClockBox(width, height);
            // The glow is centred on the clock, 1.7 times as wide and twice as tall.
            float w = box.width * 1.7f, h = box.height * 2f;
            return new Rect(box.center.x - w / 2f, box.center.y - h / 2f, w, h);
        }

        public static Rect Plaque(float width, float height, bool left)
        {
            float w = height * 0.11f;
            float h = height * 0.035f;
            float gap = height * 0.008f;
            float half = height * 0.06f;
            // Plaques sit either side of a 12% band round the centre (0.06 of the height each way)
            // with a small gap, below the clock.
            return new Rect(left ? width / 2f - half - gap - w : width / 2f + half + gap, height * 0.095f, w, h);
        }

        /// <summary>Where a plaque's symbol is drawn.</summary>
        public static Rect Icon(Rect plaque, bool left)
        {
            float h = plaque.height * IconShare, w = h * IconAspect;
            // Half the plaque's height keeps the symbol off the outer edge.
            float inset = plaque.height * 0.5f;
            return new Rect(left ? plaque.x + inset : plaque.xMax - inset - w, plaque.center.y - h / 2f, w, h);
        }

        /// <summary>Where its seconds are, between the edge and the symbol.</summary>
        public static Rect Seconds(Rect plaque, bool left)
        {
            Rect icon = Icon(plaque, left);
            float inset = plaque.height * 0.5f;
            // On the left plaque the seconds lie between the symbol and the inner edge; on the
            // right, between the outer edge and the symbol.
            return left
                ? new Rect(icon.xMax, plaque.y, plaque.xMax - inset - icon.xMax, plaque.height)
                : new Rect(plaque.x + inset, plaque.y, icon.x - plaque.x - inset, plaque.height);
        }

        /// <summary>The box its explanation appears in, under it.</summary>
        public static Rect Explanation(Rect plaque, bool left, float height, float textHeight)
        {
            float w = height * 0.34f;
            float pad = height * 0.01f;
            // The box hangs from the plaque's inner edge toward the screen's centre, so it stays
            // on screen; its height is the text plus padding on both sides.
            return new Rect(left ? plaque.xMax - w : plaque.x, plaque.yMax + height * 0.008f, w, textHeight + 2f * pad);
        }

        /// <summary>
        /// Must match the padding Explanation adds, or text overflows or leaves space.
        /// </summary>
        public static float ExplanationPadding(float height) => height * 0.01f;
    }
}
