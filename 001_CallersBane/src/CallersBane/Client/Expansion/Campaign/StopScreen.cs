/*
 * Draws a journey stop that is not a shop: a land backdrop, the title, a scene or landmark picture
 * on the right, and on the left the stop's text, its choices and their outcome in one scroll view.
 * A stop that ShopScene.Shows accepts hands the whole area to the shared ShopScene instead, and
 * each path releases the other's resources when it takes over. Draw runs for every GUI event, and
 * MakeStyles and the noteWidth sum must come before Said and RowHeight measure any row. Clicks
 * reach the hub as Choose or Leave, and a choice that needs a card goes through the deck picker
 * first.
 */
using System;
using UnityEngine;
using CallersBane.Client.Expansion.Tournament;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// A camp, a tavern or an event, each set in a scene when it has one, with a place's painting
    /// where it has no scene of its own.
    /// Cards the stop changed are shown in place of the picture, with an arrow between them when one grew into the other.
    /// </summary>
    internal sealed class StopScreen
    {
        /// <summary>Whether something covers this screen; the shop shares it.</summary>
        public bool Covered { get { return shop.Covered; } set { shop.Covered = value; } }
        private readonly PanelStyles styles;
        private readonly DeckList deck;
        private readonly ShopScene shop;
        private readonly ScrollShowcase scrolls = new ScrollShowcase(20);
        /// <summary>
        /// Scroll position, kept between frames so the view does not jump back to the top.
        /// </summary>
        private Vector2 scroll;
        /// <summary>
        /// note and noteWidth are set afresh in Draw each frame and read by RowHeight, so RowHeight
        /// is only right once both are set.
        /// </summary>
        private GUIStyle note;
        private float noteWidth;
        public void Release() { scrolls.Release(); shop.Release(); }

        public StopScreen(PanelStyles styles, DeckList deck) { this.styles = styles; this.deck = deck; shop = new ShopScene(styles, deck); }

        public void Draw(Rect area, CampaignModel model, CampaignHub hub)
        {
            CampaignStop stop = model.Road.stop;
            if (stop == null) return;
            if (ShopScene.Shows(stop)) { scrolls.Release(); shop.Draw(area, model, hub); return; }
            shop.Release();
            MakeStyles();
            float unit = Screen.height;
            string pictureLand = model.Here == null ? null : model.Here.land;
            StopChrome.Backdrop(area, pictureLand == null ? null : Resources.Load<Texture2D>("Campaign/Lands/" + pictureLand));
            area = StopChrome.Inside(area);
            string landmark = StopChrome.Landmark(model);
            float y = StopChrome.Title(styles, area, stop.title, landmark) + unit * 0.02f;
            Rect back = StopChrome.Leave(area);
            float gap = Screen.width * 0.02f;
            Rect pictureArea = new Rect(area.xMax - area.width * 0.36f, y, area.width * 0.36f, back.y - unit * 0.01f - y);
            Rect textArea = new Rect(area.x, y, pictureArea.x - gap - area.x, pictureArea.height);
            // The changed cards are shown only once the stop has an outcome.
            int[] changed = stop.outcome == null || stop.outcome.Length == 0 ? new int[0] : (stop.cards ?? new int[0]);
            // With exactly two changed cards, the first is read as having turned into the second,
            // and this sentence names them both.
            string grown = changed.Length == 2 ? CardFace.Name(changed[0]) + " becomes " + CardFace.Name(changed[1]) + "." : null;
            // It counts as growth if the model names the second card as the first's kin, or if the
            // outcome carries the same sentence. grew then adds the arrow between the cards and
            // drops that sentence from the outcome lines below.
            bool grew = grown != null && (model.KinOf(changed[0]) == changed[1] || Array.IndexOf(stop.outcome, grown) >= 0);
            if (changed.Length != 0) DrawChanged(pictureArea, changed, grew);
            else
            {
                Place(pictureArea, StopScene.For(model.Node(model.Road.at)), landmark);
                // With no changed cards the showcase is handed empty lists, and only on Repaint,
                // so it has no card to place over the picture.
                if (Event.current.type == EventType.Repaint) scrolls.Show(changed, new Rect[0], !Covered);
            }
            // Paragraph returns the height it drew, so y moves below the stop's text.
            y += styles.Paragraph(new Rect(textArea.x, y, textArea.width, 0f), stop.text, styles.Text) + unit * 0.018f;
            float rowH = PanelStyles.ButtonHeight * 0.85f;
            float rowGap = rowH + unit * 0.01f;
            CampaignChoice[] choices = stop.choices ?? new CampaignChoice[0];
            string[] outcome = Array.FindAll(stop.outcome ?? new string[0], line => !grew || line != grown);   // what the scene already shows is said once
            // The choice buttons keep to a narrow column; what each one says takes the rest of the width.
            Rect row = new Rect(textArea.x, y, textArea.width, back.y - unit * 0.01f - y);
            float outcomeHeight = 0f;
            // Widths keep 20 px back from the view, matching the content rect given to
            // BeginScrollView.
            foreach (string line in outcome) outcomeHeight += styles.Text.CalcHeight(new GUIContent(line), row.width - 20);
            float nameWidth = Mathf.Min((row.width - 20) * 0.55f, Screen.width * 0.24f);
            noteWidth = row.width - 20 - nameWidth - Screen.width * 0.012f;
            float rows = 0f;
            // The rows are summed before BeginScrollView because the content height must be known
            // up front. Each row is at least one button plus a gap and grows when its note wraps
            // taller. The drawing loop advances by the same formula, so the scroll range and what
            // is drawn agree.
            foreach (CampaignChoice choice in choices) rows += Mathf.Max(rowGap, RowHeight(Said(choice, model.Road.gold)) + unit * 0.01f);
            scroll = GUI.BeginScrollView(row, scroll, new Rect(0, 0, row.width - 20, rows + outcomeHeight + unit * 0.02f));
            float at = 0f;
            foreach (CampaignChoice c in choices)
            {
                // GUI.enabled greys a closed choice, and Choice also returns false for it, so a
                // click on it never reaches the hub. The previous value is restored after the
                // button.
                bool was = GUI.enabled; GUI.enabled = c.enabled;
                if (StopChrome.Choice(styles, new Rect(0, at, nameWidth, rowH), c, model.Road.gold))
                {
                    // What a card grows into is the deck to pick from; the rest of the choice is the story itself.
                    if (c.needsCard) deck.Pick("Which scroll grows stronger?", card => hub.Choose(c.id, card), model.KinOf);
                    else hub.Choose(c.id, 0);
                }
                GUI.enabled = was;
                string said = Said(c, model.Road.gold);
                float saidHeight = RowHeight(said);
                if (saidHeight > 0f) GUI.Label(new Rect(nameWidth + Screen.width * 0.012f, at, noteWidth, Mathf.Max(rowH, saidHeight)), said, note);
                at += Mathf.Max(rowGap, saidHeight + unit * 0.01f);
            }
            at += unit * 0.01f;
            Color standFast = styles.Text.normal.textColor;
            styles.Text.normal.textColor = PanelStyles.Bright;
            foreach (string line in outcome) at += styles.Paragraph(new Rect(0, at, row.width - 20, 0f), line, styles.Text);
            styles.Text.normal.textColor = standFast;
            GUI.EndScrollView();
            // The road button is hidden while the stop must be answered, and it turns primary once
            // the stop is done.
            if (!stop.MustAnswer() && StopChrome.BackToTheRoad(styles, area, stop.done)) hub.Leave();
        }

        /// <summary>What a proposal says beside its button: what is in the way of it, or its own text.</summary>
        string Said(CampaignChoice c, int gold)
        {
            bool gains = c.needsCard || (c.Cost() == 0 && c.text != null && c.text.StartsWith("+", StringComparison.Ordinal));
            // A disabled choice with a reason shows that reason, unless the reason is only a lack
            // of gold that the price already shows in warning colour. For example, a 30-gold
            // choice with 10 gold shows its text, not "Not enough gold". Otherwise a gain shows
            // nothing beside it, because its figure or icon sits on the button, and any other
            // choice shows its own text.
            if (!(!c.enabled && !string.IsNullOrEmpty(c.reason) && !StopChrome.PriceSaysWhy(c, gold))) return gains ? null : c.text;
            return c.reason;
        }

        /// <summary>How tall what a proposal says comes to, in the narrow column it has.</summary>
        float RowHeight(string said) { return string.IsNullOrEmpty(said) ? 0f : note.CalcHeight(new GUIContent(said), noteWidth); }

        private static void Place(Rect area, string scene, string landmark)
        {
            Texture picture = scene == null ? null : Resources.Load<Texture2D>(scene);
            Texture arms = picture != null ? picture : (landmark == null ? null : ResourceManager.LoadTexture(landmark));
            if (arms == null) return;
            // The width is the smaller of the allowed width (all of it for a scene, 85% for a
            // landmark) and what the height allows at the picture's aspect. For example, an
            // 800×600 scene in a 400×300 area comes out at 400×300.
            float width = Mathf.Min(area.width * (picture != null ? 1f : 0.85f), area.height * arms.width / arms.height);
            float height = width * arms.height / arms.width;
            Rect rect = new Rect(area.center.x - width / 2, area.center.y - height / 2, width, height);
            GUI.DrawTexture(rect, arms, ScaleMode.ScaleToFit);
            if (picture == null) return;
            // Only a scene gets the 2-px gold frame, drawn just outside the picture's edges.
            PanelStyles.Fill(new Rect(rect.x - 2f, rect.y - 2f, rect.width + 4f, 2f), PanelStyles.Gold);
            PanelStyles.Fill(new Rect(rect.x - 2f, rect.yMax, rect.width + 4f, 2f), PanelStyles.Gold);
            PanelStyles.Fill(new Rect(rect.x - 2f, rect.y, 2f, rect.height), PanelStyles.Gold);
            PanelStyles.Fill(new Rect(rect.xMax, rect.y, 2f, rect.height), PanelStyles.Gold);
        }

        private void DrawChanged(Rect area, int[] changed, bool grew)
        {
            float gap = 10;
            float arrowWide = grew ? area.width * 0.16f : 0f;
            // Cards keep a 0.593 width-to-height ratio. Each takes its share of the width left
            // after the arrow and the gaps, capped by the height. For example, a 500×400 area with
            // growth has an 80-px arrow and cards (500−80−30)/2 = 195 wide, under the 237 cap, and
            // about 329 tall.
            float wide = Mathf.Min((area.width - arrowWide - gap * (changed.Length + (grew ? 1 : -1))) / changed.Length, area.height * 0.593f);
            float tall = wide / 0.593f;
            float total = wide * changed.Length + arrowWide + gap * (changed.Length - 1 + (grew ? 1 : 0));
            float x = area.center.x - total / 2, y = area.center.y - tall / 2;
            Rect[] rects = new Rect[changed.Length];
            for (int i = 0; i < changed.Length; i++)
            {
                rects[i] = new Rect(x, y, wide, tall);
                // CardFace.Draw runs only for ids whose CardFace.Type is null. Every id and rect,
                // drawn here or not, is still passed to the showcase on Repaint.
                if (CardFace.Type(changed[i]) == null) CardFace.Draw(rects[i], changed[i], styles);
                x += wide + gap;
                if (grew && i == 0)
                {
                    PanelStyles.Icon(new Rect(x, area.center.y - arrowWide * 0.3f, arrowWide, arrowWide * 0.6f), StopChrome.Arrow);
                    x += arrowWide + gap;
                }
            }
            if (Event.current.type == EventType.Repaint) scrolls.Show(changed, rects, !Covered);
        }

        private void MakeStyles()
        {
            // note is built only once, but its font, size and colour are copied from DimText every
            // frame, so it follows any later change there.
            if (note == null) note = new GUIStyle(styles.DimText) { alignment = TextAnchor.MiddleLeft, wordWrap = true };
            note.font = styles.DimText.font; note.fontSize = styles.DimText.fontSize; note.normal.textColor = styles.DimText.normal.textColor;
        }
    }
}
