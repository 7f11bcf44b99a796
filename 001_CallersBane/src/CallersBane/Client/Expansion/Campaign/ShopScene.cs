/*
 * Draws a shop stop with IMGUI inside the area it is given. The layers are the backdrop and its
 * darkening, the land's keeper at the bottom right, the title, a speech bubble with the notice,
 * reward cards, item wares with Buy buttons, and services in the row of the Leave button. Card art
 * is not drawn here for known types. Each pass collects those ids and rects in scrollIds and
 * scrollRects, and on Repaint hands them to a ScrollShowcase that renders them. Cards of unknown
 * type are drawn here instead. Clicks go to the hub as Choose or Leave, and a service that needs a
 * card opens the deck picker first.
 */
using System;
using System.Collections.Generic;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// The Store's room in a scene of our own: its parlour backdrop, its keeper, a speech bubble
    /// with the stop's notice, the wares and the services. The keeper comes off the land the stop sits in.
    /// </summary>
    internal sealed class ShopScene
    {
        /// <summary>The shop keeper for each land.</summary>
        private static readonly Dictionary<string, string> Merchants = new Dictionary<string, string>
        {
            ["khaile"] = "keeper_lil_bro",
            ["ilmire"] = "keeper_ol_gramps",
            ["dyrra"] = "keeper_big_sis",
            ["aescalon"] = "keeper_big_sis",
        };
        private static readonly Color Ink = new Color(0.13f, 0.09f, 0.06f);
        private readonly PanelStyles styles;
        private readonly DeckList deck;
        private GUIStyle ink;
        private GUIStyle tileName;
        private readonly ScrollShowcase scrolls = new ScrollShowcase();
        /// <summary>
        /// Both lists are emptied and refilled on every Draw, reward cards first and then unsold
        /// card wares.
        /// </summary>
        private readonly List<int> scrollIds = new List<int>();
        private readonly List<Rect> scrollRects = new List<Rect>();

        public ShopScene(PanelStyles styles, DeckList deck)
        {
            this.styles = styles;
            this.deck = deck;
        }

        /// <summary>
        /// Only MERCHANT and TOWN stops use this scene.
        /// </summary>
        public static bool Shows(CampaignStop stop) => stop != null && (stop.kind == "MERCHANT" || stop.kind == "TOWN");

        /// <summary>Another window has the scroll art, so this one must not draw over it.</summary>
        public bool Covered { get; set; }

        public void Release() => scrolls.Release();

        public void Draw(Rect area, CampaignModel model, CampaignHub hub)
        {
            CampaignStop stop = model.Road.stop;
            MakeStyles();
            // The padding is 3% of the area height, but never less than 14 px.
            float pad = Mathf.Max(14f, area.height * 0.03f);
            var bg = ResourceManager.LoadTexture("Store/shop_bg");
            GUI.DrawTexture(area, bg, ScaleMode.ScaleAndCrop);
            PanelStyles.Fill(area, new Color(0f, 0f, 0f, 0.18f));

            var keeper = ResourceManager.LoadTexture("Store/" + Keeper(model.Here?.land));
            // The keeper is as tall as the smaller of 78% of the area height and the height that
            // gives 42% of the area width at the texture's aspect. In a 1000×600 area, a 400×800
            // texture gives min(468, 840) = 468 tall and 234 wide.
            float keeperHeight = Mathf.Min(area.height * 0.78f, area.width * 0.42f * keeper.height / keeper.width);
            float keeperWidth = keeperHeight * keeper.width / keeper.height;
            var keeperRect = new Rect(area.xMax - keeperWidth, area.yMax - keeperHeight, keeperWidth, keeperHeight);
            // Inside the clip, coordinates are relative to the area's corner, so the keeper's rect
            // is shifted by the area's origin.
            GUI.BeginClip(area);
            GUI.DrawTexture(new Rect(keeperRect.x - area.x, keeperRect.y - area.y, keeperWidth, keeperHeight), keeper);
            GUI.EndClip();

            Rect inside = StopChrome.Inside(area);
            float titleBottom = StopChrome.Title(styles, new Rect(inside.x, inside.y, inside.width * 0.5f, 0f),
                stop.title, StopChrome.Landmark(model));

            scrollIds.Clear();
            scrollRects.Clear();
            string[] outcome = stop.outcome ?? new string[0];
            // When the stop has an outcome, its lines joined by spaces make the notice; otherwise
            // the stop's text is used.
            string notice = outcome.Length > 0 ? string.Join(" ", outcome) : stop.text;
            float bubbleLeft = area.x + pad;
            // The bubble reaches 18% of the way into the keeper.
            float bubbleRight = keeperRect.x + keeperWidth * 0.18f;
            float margin = 20f;
            float textWidth = bubbleRight - bubbleLeft - margin * 2;
            // The bubble is tall enough for the wrapped notice plus a 20 px margin above and
            // below.
            float textHeight = ink.CalcHeight(new GUIContent(notice), textWidth);
            var bubble = new Rect(bubbleLeft, titleBottom + pad * 0.6f, bubbleRight - bubbleLeft, textHeight + margin * 2);
            DialogueBox.DrawBubble(bubble, true, true);
            GUI.Label(new Rect(bubble.x + margin, bubble.y + margin, textWidth, textHeight), notice, ink);

            // Reward cards are shown only once the stop has an outcome.
            int[] cards = outcome.Length > 0 ? stop.cards ?? new int[0] : new int[0];
            float cardHeight = Mathf.Min(keeperHeight * 0.5f, area.height * 0.38f);
            // Every card is 0.593 times as wide as it is tall.
            float cardWidth = cardHeight * 0.593f;
            const float gap = 8f;
            // The row is centred under the keeper, then pulled left if needed. For example, 3
            // cards 100 wide with an 8 px gap and a 12 px pad need 324 px, so the row starts no
            // later than 336 px before the area's right edge.
            float cardsX = keeperRect.center.x - (cards.Length * cardWidth + (cards.Length - 1) * gap) / 2;
            cardsX = Mathf.Min(cardsX, area.xMax - pad - cards.Length * (cardWidth + gap));
            for (int i = 0; i < cards.Length; i++)
            {
                // Cards sit below the bubble, or 30% of the way down the keeper, whichever is
                // lower.
                var rect = new Rect(cardsX + i * (cardWidth + gap), Mathf.Max(bubble.yMax + pad, keeperRect.y + keeperHeight * 0.3f), cardWidth, cardHeight);
                // Only cards of unknown type are drawn here; the rest are left to the showcase.
                if (CardFace.Type(cards[i]) == null) CardFace.Draw(rect, cards[i], styles);
                scrollIds.Add(cards[i]);
                scrollRects.Add(rect);
            }

            var leave = StopChrome.Leave(inside);
            // Wares start below the bubble, with room left for a badge.
            float waresTop = bubble.yMax + pad * 1.6f + StopChrome.BadgeHeight(styles);
            var choices = stop.choices ?? new CampaignChoice[0];
            int gold = model.Road.gold;
            // Wares fill the space left of the keeper, down to just above the Leave button. The y
            // that DrawWares returns is not used.
            DrawWares(new Rect(bubbleLeft, waresTop, keeperRect.x - bubbleLeft - pad, leave.y - pad - waresTop),
                choices, gold, hub);
            // Services run from just right of Leave to 62% into the keeper, or to the padded right
            // edge if that comes first, and their width is never negative.
            DrawServices(new Rect(leave.xMax + 12f, leave.y, Mathf.Max(0f,
                Mathf.Min(area.xMax - pad, keeperRect.x + keeperWidth * 0.62f) - leave.xMax - 12f), leave.height),
                choices, gold, hub);

            if (StopChrome.BackToTheRoad(styles, inside, stop.done)) hub.Leave();

            // The art is handed over only on Repaint. While Covered is set, the showcase moves its
            // cards off screen.
            if (Event.current.type == EventType.Repaint) scrolls.Show(scrollIds.ToArray(), scrollRects.ToArray(), !Covered);
        }

        /// <summary>The keeper of the land's shop; a land with none listed gets Big Sis's counter.</summary>
        private static string Keeper(string land) =>
            land != null && Merchants.TryGetValue(land, out string id) ? id : "keeper_big_sis";

        /// <summary>
        /// Wares are choices whose id starts with "item:". Each tile's width is the smallest of 190
        /// px, an equal share of the width, and 0.593 times the height left after the button.
        /// Returns the y just below the tiles, their buttons and a gap.
        /// </summary>
        private float DrawWares(Rect area, CampaignChoice[] choices, int gold, CampaignHub hub)
        {
            var wares = new List<CampaignChoice>();
            foreach (var choice in choices) if (choice.id != null && choice.id.StartsWith("item:", StringComparison.Ordinal)) wares.Add(choice);
            if (wares.Count == 0) return area.y;

            const float gap = 12f;
            float nameHeight = PanelStyles.LineHeight(tileName);
            float buttonHeight = PanelStyles.ButtonHeight * 0.75f;
            float tileSide = Mathf.Min(190f, (area.width - gap * (wares.Count - 1)) / wares.Count,
                Mathf.Max(40f, area.height - buttonHeight - 6f) * 0.593f);
            float cardHeight = tileSide / 0.593f;

            for (int i = 0; i < wares.Count; i++)
            {
                var ware = wares[i];
                var card = new Rect(area.x + i * (tileSide + gap), area.y, tileSide, cardHeight);
                // A ware counts as sold when its reason is exactly "Sold".
                bool sold = ware.reason == "Sold";
                var tradingCard = ware.card != 0 ? CardFace.Type(ware.card) : null;
                // An unsold ware with a known card goes to the showcase. Every other ware is drawn
                // here in a frame, with card art or a relic icon.
                if (tradingCard != null && !sold)
                {
                    scrollIds.Add(ware.card);
                    scrollRects.Add(card);
                }
                else
                {
                    new ScrollsFrame(card).AddNinePatch(ScrollsFrame.Border.DARK_SHARP, NinePatch.Patches.CENTER).Draw();
                    var inner = new Rect(card.x + 6, card.y + 6, card.width - 12, card.height - 12);
                    var store = GUI.color;
                    // Sold or disabled wares are drawn in grey, and the previous colour is put
                    // back afterwards.
                    GUI.color = sold || !ware.enabled ? new Color(0.55f, 0.55f, 0.55f) : Color.white;
                    if (tradingCard != null)
                        GUI.DrawTexture(inner, App.AssetLoader.LoadCardImage(new Card(0L, tradingCard).getCardImage()), ScaleMode.ScaleAndCrop);
                    else GUI.DrawTexture(inner, RelicIcon.For(ware.relic), ScaleMode.ScaleToFit);
                    GUI.color = store;
                    if (sold) GUI.DrawTexture(inner, ResourceManager.LoadTexture("Store/sold_out"), ScaleMode.ScaleToFit);

                    var plate = new Rect(card.x + 6, card.yMax - 6 - nameHeight * 2.2f, card.width - 12, nameHeight * 2.2f);
                    PanelStyles.Fill(plate, new Color(0.06f, 0.045f, 0.03f, 0.82f));
                    GUI.Label(new Rect(plate.x + 4, plate.y, plate.width - 8, plate.height), ware.label, tileName);
                    // A description shows as a tooltip while the mouse is over the tile.
                    if (!string.IsNullOrEmpty(ware.text) && card.Contains(Event.current.mousePosition)) App.Tooltip.setText(ware.label + "\n\n" + ware.text);
                }
                StopChrome.Copies(styles, card, ware.copies);

                if (!sold)
                {
                    var buy = new Rect(card.x, card.yMax + 6f, card.width, buttonHeight);
                    bool store = GUI.enabled;
                    GUI.enabled = store && ware.enabled;
                    // The price is formatted culture-invariant, and the last-but-one flag is set
                    // when the price is more than the gold in hand. A click counts only for an
                    // enabled ware.
                    if (StopChrome.Button(styles, buy, "Buy", "Shared/gold_icon", ware.price.ToString(System.Globalization.CultureInfo.InvariantCulture), ware.price > gold, false) && ware.enabled) hub.Choose(ware.id, 0);
                    GUI.enabled = store;
                    // A disabled ware shows its reason as a tooltip when the mouse is over its Buy
                    // button.
                    if (!ware.enabled && !string.IsNullOrEmpty(ware.reason) && buy.Contains(Event.current.mousePosition)) App.Tooltip.setText(ware.reason);
                }
            }
            return area.y + cardHeight + buttonHeight + 6f + gap;
        }

        private void DrawServices(Rect area, CampaignChoice[] choices, int gold, CampaignHub hub)
        {
            var services = new List<CampaignChoice>();
            // Every choice that is not an item becomes a service, including choices with a null
            // id.
            foreach (var choice in choices) if (choice.id == null || !choice.id.StartsWith("item:", StringComparison.Ordinal)) services.Add(choice);

            const float gap = 12f;
            // The row is split evenly between the services, and Max(1) keeps an empty list from
            // dividing by zero.
            float width = (area.width - gap * (services.Count - 1)) / Mathf.Max(1, services.Count);
            for (int i = 0; i < services.Count; i++)
            {
                var choice = services[i];
                var rect = new Rect(area.x + i * (width + gap), area.y, width, area.height);
                bool store = GUI.enabled;
                GUI.enabled = store && choice.enabled;
                if (StopChrome.Choice(styles, rect, choice, gold, false))
                {
                    // A choice that needs a card opens the deck picker. The id is copied into a
                    // local that the callback closes over, and the scroll is sent once one is
                    // picked.
                    if (choice.needsCard)
                    {
                        string id = choice.id;
                        deck.Pick("Which scroll grows stronger?", card => hub.Choose(id, card), hub.Model.KinOf);
                    }
                    else hub.Choose(choice.id, 0);
                }
                GUI.enabled = store;
                // A disabled service shows its reason, or its text when it has no reason.
                string extra = !choice.enabled ? choice.reason ?? choice.text : choice.text;
                if (!string.IsNullOrEmpty(extra) && rect.Contains(Event.current.mousePosition)) App.Tooltip.setText(choice.Label() + "\n\n" + extra);
            }
        }

        private void MakeStyles()
        {
            // The styles are built once, but font, size and colour are copied again on every call
            // so they follow any change in the panel styles.
            if (ink == null)
            {
                ink = new GUIStyle(styles.Text) { wordWrap = true, alignment = TextAnchor.UpperLeft };
                tileName = new GUIStyle(styles.Small) { alignment = TextAnchor.MiddleCenter, clipping = TextClipping.Clip, wordWrap = true };
            }
            ink.font = styles.Text.font;
            ink.fontSize = styles.Text.fontSize;
            ink.normal.textColor = Ink;
            tileName.font = styles.Small.font;
            tileName.fontSize = styles.Small.fontSize;
            tileName.normal.textColor = PanelStyles.Gold;
        }
    }
}
