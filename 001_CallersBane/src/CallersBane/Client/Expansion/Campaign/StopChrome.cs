using System;
using System.Text.RegularExpressions;
using UnityEngine;
using CallersBane.Client.Expansion.Tournament;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>What one journey stop looks like, whatever happens in it, and how it is stepped through.</summary>
    internal static class StopChrome
    {
        public const string Coin = "Shared/gold_icon";
        public const string ScrollIcon = "Shared/scroll_icon";
        public const string GrowsIcon = "achievement/Crafting-shinyscroll";
        public const string Arrow = "tutorial/Tutorial_arrow_noglow";
        public const string NotEnoughGold = "Not enough gold";

        /// <summary>
        /// The plaque and the copies badge share this near-opaque dark brown, so both read as one
        /// kind of label over any backdrop.
        /// </summary>
        private static readonly Color PlateColour = new Color(0.07f, 0.05f, 0.03f, 0.9f);

        // A choice whose text starts with a health gain shows that figure in place of a price.
        private static readonly Regex Gain = new Regex("^\\+(\\d+) health");

        /// <summary>Which picture names the stop; null reads as plain at the caller.</summary>
        public static string Landmark(CampaignModel model)
        {
            // Any missing link, no model, no road or no node for where the road is, ends in null
            // rather than throwing.
            CampaignNode here = model == null ? null : model.Node(model.Road == null ? null : model.Road.at);
            if (here == null) return null;
            // A stop on the road takes its picture from its land's tile set, while a place is
            // looked up by its own id and lowercased kind.
            if (!here.place) return TileSet.For(here.land).Stop(here.kind, here.@ref);
            return TileSet.Place(here.id, here.kind == null ? null : here.kind.ToLowerInvariant());
        }

        /// <summary>A lock's own cost says what a shut gate says, and the price under the button says it too.</summary>
        public static bool PriceSaysWhy(CampaignChoice c, int gold) { return c.reason == NotEnoughGold && c.Cost() > gold; }

        /// <summary>Where the scene is drawn, leaving a margin inside the backdrop.</summary>
        public static Rect Inside(Rect area)
        {
            // The margin never falls below 14 pixels; at a height of 1000 it is 30.
            float pad = Mathf.Max(14f, area.height * 0.03f);
            return new Rect(area.x + pad, area.y + pad, area.width - pad * 2f, area.height - pad * 2f);
        }

        public static void Backdrop(Rect area, Texture picture, float dark = 0.62f)
        {
            // With no picture the area is left as it is, with no darkening either.
            if (picture == null) return;
            GUI.DrawTexture(area, picture, ScaleMode.ScaleAndCrop);
            // The darkening goes over the picture so text drawn later stays readable; 0.62 leaves
            // about a third of the picture showing.
            PanelStyles.Fill(area, new Color(0f, 0f, 0f, dark));
        }

        /// <summary>The name, on a plaque behind it, with the place's threat spelt out beside it.  Returns the y below it.</summary>
        public static float Title(PanelStyles styles, Rect area, string title, string landmark, BattleThreat threat = null)
        {
            float line = PanelStyles.LineHeight(styles.Heading);
            float bar = line + 10f;
            float pad = bar * 0.45f;
            Texture arms = landmark == null ? null : ResourceManager.LoadTexture(landmark);
            // The arms stand 1.7 plaques tall and rise above the plaque, whose bottom lines up
            // with the bottom of the art.
            float artSize = bar * 1.7f;
            // The width keeps the texture's aspect ratio: a 200 by 100 texture with artSize 60
            // gives 120.
            float artWidth = arms == null ? 0f : artSize * arms.width / arms.height;
            float wordWidth = styles.Heading.CalcSize(new GUIContent(title)).x;
            float iconSize = line * 0.85f;
            // The first sword takes a full icon and each further one 0.8 of an icon, since they
            // overlap; three swords at icon 20 take 20 + 32.
            float menaceWidth = threat == null ? 0f : pad * 0.5f + iconSize + iconSize * 0.8f * (threat.Swords - 1);
            // The plaque sits so that its bottom is artSize below the top of the area, and is
            // never wider than the area.
            Rect plate = new Rect(area.x, area.y + artSize - bar, Mathf.Min(area.width, artWidth + wordWidth + menaceWidth + pad * 2f), bar);
            PanelStyles.Fill(plate, PlateColour);
            PanelStyles.Fill(new Rect(plate.x, plate.yMax - 2f, plate.width, 2f), PanelStyles.Gold);
            if (arms != null) GUI.DrawTexture(new Rect(plate.x + pad * 0.4f, plate.yMax - artSize, artWidth, artSize), arms, ScaleMode.ScaleToFit);
            float x = plate.x + pad + artWidth;
            // The title's rectangle runs to the plaque's right edge, so a long title is clipped
            // there.
            GUI.Label(new Rect(x, plate.y, plate.xMax - x, bar), title, styles.Heading);
            x += wordWidth + pad * 0.5f;
            Texture sword = threat == null ? null : ResourceManager.LoadTexture("battleui/stats/icon_attack");
            for (int i = 0; sword != null && i < threat.Swords; i++)
            {
                GUI.DrawTexture(new Rect(x + i * iconSize * 0.8f, plate.center.y - iconSize / 2f, iconSize, iconSize), sword, ScaleMode.ScaleToFit);
            }
            // The caller lays out from the plaque's bottom, which is artSize below the area's top
            // whether or not there is art.
            return plate.yMax;
        }

        /// <summary>A way forward, with what it costs or gets beside it; true when it is clicked and open.</summary>
        public static bool Choice(PanelStyles styles, Rect rect, CampaignChoice c, int gold, bool primary = false)
        {
            int cost = c.Cost();
            // A health gain is looked for only on choices with no price, so a priced choice always
            // shows its price.
            Match worth = cost > 0 || c.text == null ? Match.Empty : Gain.Match(c.text);
            // The order matters: a gain wins over a price, a price over a card to grow, and only a
            // plain choice gets no icon or figure.
            bool run = worth.Success ? Button(styles, rect, c.Label(), IdolPicture.For(null, 10, 10), "+" + worth.Groups[1].Value, false, primary)
                : cost > 0 ? Button(styles, rect, c.Label(), Coin, cost.ToString(System.Globalization.CultureInfo.InvariantCulture), cost > gold, primary)
                : c.needsCard ? Button(styles, rect, c.Label(), GrowsIcon, "", false, primary)
                : primary ? styles.PrimaryButton(rect, c.Label()) : styles.Button(rect, c.Label());
            // The full text goes into the tooltip only where the button shows a figure or icon in
            // place of it.
            if (!string.IsNullOrEmpty(c.text) && (worth.Success || c.needsCard) && rect.Contains(Event.current.mousePosition)) App.Tooltip.setText(c.text);
            // A click on a disabled choice is never reported as taken.
            return run && c.enabled;
        }

        /// <summary>Words on the left, a picture and the number on the right, so a price and a gain read the same.</summary>
        public static bool Button(PanelStyles styles, Rect rect, string label, string icon, string value, bool @short, bool primary = false)
        {
            GUIStyle st = primary ? styles.MainButton : styles.ButtonStyle;
            float size = rect.height * 0.56f, pad = rect.height * 0.12f;
            float wordWidth = string.IsNullOrEmpty(value) ? 0f : styles.Heading.CalcSize(new GUIContent(value)).x;
            float width = size + wordWidth + pad * 3f;
            // The padding is copied by value first, because the style is shared and must be put
            // back exactly after the button is drawn.
            RectOffset was = new RectOffset(st.padding.left, st.padding.right, st.padding.top, st.padding.bottom);
            // Widening the right padding keeps the label from running under the icon and figure
            // drawn over the button's right end.
            st.padding = new RectOffset(was.left, was.right + (int)width, was.top, was.bottom);
            bool run = primary ? styles.PrimaryButton(rect, label) : styles.Button(rect, label);
            st.padding = was;
            float x = rect.xMax - width + pad;
            Texture picture = ResourceManager.LoadTexture(icon);
            Rect at = new Rect(x, rect.center.y - size / 2f, size, size);
            // Crystal icons are cropped to their middle 60 percent of width so they fill the same
            // square as the other icons.
            if (picture != null && icon.StartsWith("BattleMode/Crystals/", StringComparison.Ordinal)) GUI.DrawTextureWithTexCoords(new Rect(at.x + at.width * 0.2f, at.y, at.width * 0.6f, at.height), picture, IdolPicture.Crop);
            else if (picture != null) GUI.DrawTexture(at, picture, ScaleMode.ScaleToFit);
            if (wordWidth > 0f)
            {
                // The heading colour is shared, so it is saved and restored around the figure; a
                // price beyond the gold shows in the warning colour.
                Color said = styles.Heading.normal.textColor;
                styles.Heading.normal.textColor = @short ? PanelStyles.Warning : PanelStyles.Bright;
                GUI.Label(new Rect(at.xMax + pad * 0.5f, rect.y, wordWidth + pad, rect.height), value, styles.Heading);
                styles.Heading.normal.textColor = said;
            }
            return run;
        }

        /// <summary>Bottom left; the way takes the bottom right, so the two cannot cross.</summary>
        public static Rect Leave(Rect area)
        {
            float h = PanelStyles.ButtonHeight * 0.85f;
            // Never narrower than 180 pixels, so the label fits on small screens.
            return new Rect(area.x, area.yMax - h, Mathf.Max(180f, Screen.width * 0.14f), h);
        }

        /// <summary>Bottom right: the way onward.</summary>
        public static Rect Next(Rect area)
        {
            float h = PanelStyles.ButtonHeight;
            // The onward button takes 18 percent of the screen width at the area's right edge.
            return new Rect(area.xMax - Screen.width * 0.18f, area.yMax - h, Screen.width * 0.18f, h);
        }

        public static bool BackToTheRoad(PanelStyles styles, Rect area, bool done)
        {
            // Once the stop is done, leaving becomes the highlighted button.
            return done ? styles.PrimaryButton(Leave(area), "Back to the road") : styles.Button(Leave(area), "Back to the road");
        }

        /// <summary>How tall the badge with the number of copies is.</summary>
        public static float BadgeHeight(PanelStyles styles)
        {
            return PanelStyles.LineHeight(styles.Big) + 2f;
        }

        /// <summary>A badge with the number of copies, above the card's upper right corner.</summary>
        public static void Copies(PanelStyles styles, Rect card, int copies)
        {
            // A single copy gets no badge.
            if (copies <= 1) return;
            GUIContent plate = new GUIContent("×" + copies.ToString(System.Globalization.CultureInfo.InvariantCulture));
            float tall = BadgeHeight(styles);
            // Wide enough for the figure and a margin either side of it.
            float wide = Mathf.Max(tall * 1.4f, styles.Big.CalcSize(plate).x + tall * 0.6f);
            // The badge sits 3 pixels above the card, right-aligned with it.
            Rect badge = new Rect(card.xMax - wide, card.y - tall - 3f, wide, tall);
            PanelStyles.Fill(badge, PlateColour);
            PanelStyles.Fill(new Rect(badge.x, badge.yMax - 2f, badge.width, 2f), PanelStyles.Gold);
            GUI.Label(badge, plate, styles.Big);
        }

        /// <summary>A prize: its picture and the figure beside it.  Returns the x after it.</summary>
        public static float Reward(PanelStyles styles, float x, float centreY, float size, Texture icon, string value)
        {
            if (icon != null) GUI.DrawTexture(new Rect(x, centreY - size / 2f, size, size), icon, ScaleMode.ScaleToFit);
            // The icon's square is skipped even when there is no icon, so prizes stay in line.
            x += size;
            if (string.IsNullOrEmpty(value)) return x;
            float width = styles.Heading.CalcSize(new GUIContent(value)).x;
            Color pen = styles.Heading.normal.textColor;
            styles.Heading.normal.textColor = PanelStyles.Bright;
            // The label is twice the icon's height and centred on it, so a tall font is not
            // clipped.
            GUI.Label(new Rect(x + size * 0.15f, centreY - size, width + 4f, size * 2f), value, styles.Heading);
            styles.Heading.normal.textColor = pen;
            return x + size * 0.15f + width;
        }

    }

    /// <summary>What the map says about a journey stop.</summary>
    public sealed class StopDetails
    {
        StopDetails(CampaignNode node)
        {
            Kind = CampaignModel.KindLabel(node.kind);
            // A name that only repeats the kind counts as no name.
            Name = string.IsNullOrEmpty(node.name) || node.name == Kind ? null : node.name;
            // The map already names a Battle, an Elite Battle and the Final Battle; only the name they carry is news.
            Plaque = !node.place && (node.kind == "BATTLE" || node.kind == "ELITE") ? Kind : (Name ?? Kind);
            CanTravel = node.reachable;
            // The first true flag decides, so a stop that is both current and locked reads "You
            // are here."
            Status = node.current ? "You are here."
                : node.locked ? "Its gates are shut, for now."
                : node.reachable ? "You can travel here."
                : node.visited ? "You have been here."
                : "Further along the road.";
            About = AboutKind(node.kind);
            Opponent = string.IsNullOrEmpty(node.opponent) ? null : node.opponent;
            // A faction is looked up only when there is an opponent; otherwise it stays null.
            Faction = Opponent == null ? (ResourceType?)null : ResourceIcon.Of(node.faction);
            Twist = string.IsNullOrEmpty(node.twist) ? null : node.twist;
        }
        public static StopDetails For(CampaignNode node) { return node == null ? null : new StopDetails(node); }
        public string Kind { get; }
        public string Name { get; }
        /// <summary>What the plaque reads: the name for a place or a stop with a name of its own, otherwise the kind.</summary>
        public string Plaque { get; }
        public string Status { get; }
        public string About { get; }
        public bool CanTravel { get; }
        public string Opponent { get; }
        public ResourceType? Faction { get; }
        public string Twist { get; }
        public static string AboutKind(string kind)
        {
            // An unknown or null kind has no description.
            switch (kind)
            {
                case "BATTLE": return "A battle. Win it for gold, and a scroll from the beaten deck or your patron's.";
                case "ELITE": return "A harder battle with a twist of its own. It pays more gold.";
                case "LEGEND": return "A legend of the land, waiting for you. It guards a relic.";
                case "FINAL": return "Your patron's nemesis. Win, and the contract is fulfilled.";
                case "ROAMER": return "A Caller who walks the roads as they please. Wherever you meet, you fight.";
                case "CAMP": return "A fire for the night: mend the idols, and let the fire make a scroll stronger.";
                case "MERCHANT": return "Spells and enchantments for gold, mending, and making a scroll stronger, for a price.";
                case "HOME": return "A great hall: a rest and a market.";
                case "CITY": return "A great city.";
                case "TOWN": return "A rest, a market, and news of the road.";
                case "STRONGHOLD": return "A legend's seat.";
                case "SITE": return "A place the story remembers.";
                case "SECRET": return "Somewhere few have been.";
                case "TAVERN": return "A story, a stranger, and a choice.";
                case "EVENT": return "A choice on the road, and what it costs.";
                default: return null;
            }
        }
    }
}
