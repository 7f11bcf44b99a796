using System.Linq;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign {
    // Choosing between relics - one box per relic laid out in a row across the stop's band:
    // its picture in its gold frame above its name, what kind of relic it is, what it does,
    // the flavour beneath, and one button of its own to choose it by.
    internal sealed class RelicChoiceScreen {
        readonly PanelStyles styles;
        GUIStyle name;                  // the relic's name, wrapping within its box

        public RelicChoiceScreen(PanelStyles styles) { this.styles = styles; }

        public void Draw(Rect area, CampaignRelic[] relics, string heading, string subheading,
            string button, string choicePrefix, CampaignHub hub) {
            // A null list is treated as empty, so the heading still draws.
            relics = relics ?? new CampaignRelic[0];
            // Font and size are copied each frame so this style follows the heading if it is
            // rebuilt.
            if (name == null) name = new GUIStyle(styles.Heading) { wordWrap = true };
            name.font = styles.Heading.font;
            name.fontSize = styles.Heading.fontSize;
            var screen = (float)Screen.height;
            float y = area.y + styles.SectionHeading(area, heading, subheading) + screen * 0.012f;
            if (relics.Length == 0) return;
            const float boxBorder = 12f;                   // the ninepatch's own inset
            float gap = Screen.width * 0.02f;
            // Each box takes at most 30% of the width, so two relics do not stretch across the
            // whole band.
            float boxW = Mathf.Min(area.width * 0.3f,
                (area.width - gap * (relics.Length - 1)) / relics.Length);
            // The row is centred; with fewer boxes than fit, the leftover width is split evenly on
            // both sides.
            float boxX = area.x + (area.width - boxW * relics.Length - gap * (relics.Length - 1)) / 2f;
            float lineH = PanelStyles.ButtonHeight * 0.85f;
            for (int i = 0; i < relics.Length; i++) {
                var relic = relics[i];
                var box = new Rect(boxX + i * (boxW + gap), y, boxW, area.yMax - y);
                var patch = new ScrollsFrame(box)
                    .AddNinePatch(ScrollsFrame.Border.DARK_CURVED, NinePatch.Patches.CENTER);
                patch.Draw();
                // The inset is at least the ninepatch's border and grows with wide boxes.
                float inner = Mathf.Max(boxBorder, boxW * 0.07f);
                var interior = new Rect(box.x + inner, box.y + inner,
                    box.width - inner * 2f, box.height - inner * 2f);

                // The art is limited by both width and height, so a short band does not push the
                // text down into the button.
                var art = Mathf.Min(interior.width * 0.55f, interior.height * 0.32f);
                var icon = new Rect(interior.center.x - art / 2f, interior.y, art, art);
                var hot = GUI.enabled && box.Contains(Event.current.mousePosition);
                if (Event.current.type == EventType.Repaint)
                    RelicIcon.Draw(icon, relic, false, hot);

                float cy = icon.yMax + screen * 0.012f;
                cy += styles.Paragraph(new Rect(interior.x, cy, interior.width, 0), relic.name, name);
                cy += styles.Paragraph(new Rect(interior.x, cy, interior.width, 0),
                    relic.major ? "Relic" : "Minor relic", styles.Dim);
                cy += screen * 0.008f;
                cy += styles.Paragraph(new Rect(interior.x, cy, interior.width, 0), relic.text, styles.Text) + screen * 0.008f;
                if (!string.IsNullOrEmpty(relic.flavor))
                    styles.Paragraph(new Rect(interior.x, cy, interior.width, interior.yMax - lineH - cy), relic.flavor, styles.DimText);

                // The button along the bottom of the box's interior.
                var buttonRect = new Rect(interior.x, interior.yMax - lineH, interior.width, lineH);
                if (styles.PrimaryButton(buttonRect, button))
                    hub.Choose(choicePrefix + relic.id, 0);
            }
        }
    }

    internal static class RelicIcon {
        const string Folder = "Campaign/Relics/";       // Assets/Resources
        const string Fallback = "store/magic_tome_buy_scrolls";     // every relic's last resort

        // Each relic's own picture under Assets/Resources/Campaign/Relics, named for its id;
        // a relic without one shows the fallback art.
        public static Texture For(string id) {
            Texture texture = string.IsNullOrEmpty(id) ? null
                : Resources.Load<Texture2D>(Folder + id);
            // Whether the id is empty or has no texture, the fallback is used.
            return texture != null ? texture : ResourceManager.LoadTexture(Fallback);
        }

        // The slot around a relic's art - gold bordered, brighter when lit, dimmer when not;
        // a boon's border is a little heavier than a relic's.
        public static void Draw(Rect slot, CampaignRelic relic, bool boon, bool lit) {
            // A boon's frame is always fully opaque; a relic's frame is dimmed to 0.45 alpha when
            // not lit.
            var frame = boon ? PanelStyles.Gold
                : new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, lit ? 0.9f : 0.45f);
            PanelStyles.Fill(slot, frame);
            // The border is never thinner than one pixel, so small slots keep a visible frame.
            float border = Mathf.Max(1f, slot.width * (boon ? 0.06f : 0.04f));
            var well = new Rect(slot.x + border, slot.y + border,
                slot.width - border * 2f, slot.height - border * 2f);
            PanelStyles.Fill(well, lit ? new Color(0.22f, 0.17f, 0.11f, 1f) : new Color(0.1f, 0.075f, 0.05f, 1f));
            float pad = well.width * 0.06f;
            GUI.DrawTexture(new Rect(well.x + pad, well.y + pad, well.width - pad * 2f, well.height - pad * 2f),
                For(relic != null ? relic.id : null), ScaleMode.ScaleToFit);
        }

        // A relic the tooltip way: its name, what it is, what it does, and the flavour
        // if there is any.
        public static string Tooltip(CampaignRelic relic, bool boon) {
            var what = boon ? "Your patron's boon" : relic.major ? "Relic" : "Minor relic";
            return relic.name + "\n" + what + "\n\n" + relic.text
                + (string.IsNullOrEmpty(relic.flavor) ? "" : "\n\n" + relic.flavor);
        }
    }

    // How many relics fit in a row of square tiles, and how many are left over.
    public sealed class RelicRow {
        readonly Rect room;

        public RelicRow(Rect room, int count) {
            this.room = room;
            Count = Mathf.Max(0, count);
            Size = room.height;                                   // one square
            Gap = Mathf.Max(3f, Size * 0.10f);
            var pitch = Size + Gap;
            // The row fits n tiles and n-1 gaps, hence the extra gap added to the width. 100 wide
            // at size 30, gap 3, fits 3.
            int fit = Size <= 0f ? 0 : Mathf.Max(0, Mathf.FloorToInt((room.width + Gap) / pitch));
            // When not everything fits, one tile is given up, presumably for a count of what is
            // hidden. Four relics with room for 3 show 2 and hide 2.
            Shown = Count <= fit ? Count : Mathf.Max(0, fit - 1);
        }
        public int Count { get; }
        public int Shown { get; }
        public int Hidden { get { return Count - Shown; } }
        public float Size { get; }
        public float Gap { get; }

        /// <summary>The square of slot <c>i</c>, counted from the left of the row.</summary>
        public Rect Slot(int i) {
            return new Rect(room.x + i * (Size + Gap), room.y, Size, Size);
        }
    }
}
