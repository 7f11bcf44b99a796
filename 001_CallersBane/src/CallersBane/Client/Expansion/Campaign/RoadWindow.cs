namespace CallersBane.Client.Expansion.Campaign
{
    using CallersBane.Client.Expansion.Tournament;
    using UnityEngine;

    /// <summary>
    /// The frame every campaign window holds its own ground with: a framed sheet, smoked over the
    /// world map. The windows draw into the rect it returns.
    /// </summary>
    internal static class RoadWindow
    {
        public static Rect Draw(HudLayout layout)
        {
            // Darkens the whole map behind the window.
            PanelStyles.Fill(layout.Map, new Color(0f, 0f, 0f, 0.55f));
            Rect window = layout.Window;
            new ScrollsFrame(window).AddNinePatch(ScrollsFrame.Border.DARK_CURVED, NinePatch.Patches.CENTER).Draw();

            // Padding is 2.5% of screen height, never less than 16 px; the returned rect is the
            // window shrunk by it on every side.
            float pad = Mathf.Max(16f, Screen.height * 0.025f);
            return new Rect(window.x + pad, window.y + pad, window.width - pad * 2, window.height - pad * 2);
        }
    }
}
