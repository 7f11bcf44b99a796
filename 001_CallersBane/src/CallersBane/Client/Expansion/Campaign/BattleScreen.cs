using System;
using System.Globalization;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CallersBane.Client.Expansion.Campaign {
    /// <summary>
    /// A campaign battle's screen: its backdrop, title and threat, the opponent, the story text, what a win brings, and the button that starts the fight.
    /// </summary>
    internal sealed class BattleScreen {
        private readonly PanelStyles styles;

        public BattleScreen(PanelStyles styles) {
            this.styles = styles;
        }

        /// <summary>The stakes, shown when the fight button is hovered.</summary>
        private const string Stakes = "Your idols carry their damage into the battle. Lose it, or surrender, and the road ends.";

        public void Draw(Rect area, CampaignModel model, CampaignHub hub) {
            CampaignBattle battle = model.Road.battle;
            // With no battle on the road the screen draws nothing at all.
            if (battle == null) {
                return;
            }
            float screen = Screen.height;
            // The backdrop is drawn before Inside narrows the area, so it covers the full area.
            StopChrome.Backdrop(area, Backdrop(battle.background), 0.55f);
            area = StopChrome.Inside(area);
            // Title returns the y below the title; spacing is a share of the screen's height, so
            // it scales with the resolution.
            float y = StopChrome.Title(styles, area, battle.title, StopChrome.Landmark(model), BattleThreat.Of(battle.difficulty)) + screen * 0.02f;
            Rect fight = StopChrome.Next(area);
            // The faction of the node the road is at, where it has one.
            ResourceType? house = ResourceIcon.Of(model.Node(model.Road.at)?.faction);
            // The opponent's portrait, where it is a known card or has painted art, drawn in a column on the right with the faction's gem on it.
            CardType foe = CardFace.ByName(battle.opponent);
            // Either a known card or painted art is enough to give the portrait column.
            bool bearing = foe != null || CardFace.Painted(battle.opponent, "neutral", "taunt") != null;
            if (bearing) {
                float width = area.width * 0.34f;
                Rect card = new Rect(area.xMax - width, y, width, fight.y - screen * 0.02f - y);
                CardFace.Portrait(card, battle.opponent, foe, false);
                float em = PanelStyles.LineHeight(styles.Heading) * 1.2f;
                ResourceIcon.DrawGem(new Rect(card.x + em * 0.3f, card.y + em * 0.3f, em, em), house);
                // The rest of the screen's text is narrowed to the left of the portrait column.
                area = new Rect(area.x, area.y, area.width - width - Screen.width * 0.02f, area.height);
            }
            // The opponent's name, where it differs from the title, preceded by the faction's gem where there is no portrait to carry it.
            bool named = !string.IsNullOrEmpty(battle.opponent) && battle.opponent != battle.title;
            // The gem shows on this line only when there is no portrait to carry it.
            if (named || (!bearing && house != null)) {
                float line = PanelStyles.LineHeight(styles.Small);
                float x = area.x;
                if (!bearing && house != null) {
                    ResourceIcon.DrawGem(new Rect(x, y, line, line), house);
                    x += line * 1.3f;
                }
                if (named) {
                    GUI.Label(new Rect(x, y, area.xMax - x, line), battle.opponent, styles.Small);
                }
                y += line + screen * 0.012f;
            }
            y += styles.Paragraph(new Rect(area.x, y, area.width, 0), battle.text, styles.Text) + screen * 0.014f;
            if (!string.IsNullOrEmpty(battle.twist)) {
                // The shared Text style is recoloured for the twist and then put back, since other
                // draws use the same style.
                Color normal = styles.Text.normal.textColor;
                styles.Text.normal.textColor = PanelStyles.Bright;
                styles.Paragraph(new Rect(area.x, y, area.width, 0), battle.twist, styles.Text);
                styles.Text.normal.textColor = normal;
            }
            DrawWin(battle, fight);
            if (styles.PrimaryButton(fight, battle.fought ? "Back to the battle" : "Fight")) {
                hub.Fight();
            }
            // The tooltip is set after the button is drawn, so the stakes show whenever the
            // pointer is over it.
            if (fight.Contains(Event.current.mousePosition)) {
                App.Tooltip.setText(Stakes);
            }
            // Offered only while CampaignHub.AdminPlays is true.
            if (CampaignHub.AdminPlays && styles.Button(StopChrome.Leave(area), "Win (admin)")) {
                hub.WinBattle();
            }
        }

        /// <summary>What a win brings, drawn left of the fight button: gold where the battle carries some, a scroll to bind, and a relic where the battle
        /// carries one. The final battle shows none.</summary>
        private void DrawWin(CampaignBattle battle, Rect fight) {
            // The final battle shows no rewards.
            if (battle.kind == "FINAL") {
                return;
            }
            float height = fight.height * 0.7f;
            float wing = height * 0.4f;
            Texture relic = string.IsNullOrEmpty(battle.relic) ? null : RelicIcon.For(battle.relic);
            string gold = battle.gold > 0 ? battle.gold.ToString(CultureInfo.InvariantCulture) : null;
            // The gold slot holds an icon, 15% of its height as a spacer, the number's width and a
            // wing after it.
            float goldWidth = gold == null ? 0 : height + height * 0.15f + styles.Heading.CalcSize(new GUIContent(gold)).x + wing;
            float width = goldWidth + height + wing + (relic == null ? 0 : height + wing);
            // The rewards are laid out right to left from the fight button: the total width is
            // worked out first so they end one wing short of it.
            float x = fight.x - wing - width, centre = fight.center.y;
            // The whole offering, as one target for its tooltip.
            Rect reward = new Rect(x, fight.y, width, fight.height);
            if (gold != null) {
                x = StopChrome.Reward(styles, x, centre, height, ResourceManager.LoadTexture("Shared/gold_icon"), gold) + wing;
            }
            x = StopChrome.Reward(styles, x, centre, height, ResourceManager.LoadTexture("Shared/scroll_icon"), null) + wing;
            if (relic != null) {
                StopChrome.Reward(styles, x, centre, height, relic, null);
            }
            if (reward.Contains(Event.current.mousePosition)) {
                App.Tooltip.setText("A win brings " + (gold == null ? "" : gold + " gold, ") + "a scroll to bind" + (relic == null ? "" : ", and a relic") + ".");
            }
        }

        /// <summary>The first image of the named arena background, or null where the battle names none or it has no images.</summary>
        private static Texture Backdrop(string name) {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }
            int id = BackgroundData.getBackgroundIdFor(name);
            // A negative id means there is no such background.
            var art = id < 0 ? null : BackgroundData.getBackground(id).getImages();
            return art == null || art.Count == 0 ? null : Resources.Load<Texture2D>(art[0].filename);
        }
    }
}
