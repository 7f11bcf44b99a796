/*
 * Draws the weekly tournament screen with Unity's immediate-mode GUI, using the hub that
 * TournamentHooks exposes. DrawArenaButton opens the panel from the lobby. HideMouseFromArena
 * moves the event's mouse position off-screen while the panel is open, and a later DrawOverArena
 * call puts it back. DrawOverArena then dims the screen and draws a framed card with a title and a
 * close button. Below the title it shows either the overview (entry card plus a rules or
 * last-bracket tab) or, once the tournament runs, the bracket beside your match card. Across
 * frames the panel keeps the bracket scroll position, the tab choice tied to a tournament id, and
 * the hidden mouse position.
 */
using System;
using System.Collections.Generic;
using CallersBane.Client.Expansion.Arena;
using UnityEngine;

namespace CallersBane.Client.Expansion.Tournament
{
    // The tournament's screen body, drawn over the lobby's content area.
    public sealed class TournamentPanel
    {
        /// <summary>
        /// May be null. DrawArenaButton and IsOpen check for that before reading the model.
        /// </summary>
        static TournamentHub Hub
            => TournamentHooks.Hub;

        /// <summary>
        /// Unity's real-time clock, not scaled by Time.timeScale. Every countdown passes it to the
        /// model's SecondsUntil.
        /// </summary>
        static float Now
            => Time.realtimeSinceStartup;

        /// <summary>
        /// Screen height, used as the unit for gaps, insets and thicknesses so the layout scales
        /// with the window.
        /// </summary>
        static float H
            => Screen.height;

        const string Unknown = "to be decided";

        readonly PanelStyles styles = new PanelStyles();
        readonly ArenaButton arenaButton = new ArenaButton("Tournament");
        Vector2 scrollBracket;
        bool showRules;
        /// <summary>
        /// Id of the tournament the rules/bracket tab choice was made for. -1 matches no
        /// tournament, so the first overview draw picks a default tab.
        /// </summary>
        long rulesChosenFor = -1;
        /// <summary>
        /// The six styles below stay null until MakeStyles first runs inside DrawOverArena.
        /// </summary>
        GUIStyle roundLabel;
        GUIStyle nameStyle;
        GUIStyle winsStyle;
        GUIStyle matchState;
        GUIStyle statusRight;
        GUIStyle closeButton;
        // While the panel is up, the cursor is nudged off-screen so nothing
        // under the panel lights up, and put back when the panel is drawn.
        Vector2? hiddenMouse;

        /// <summary>
        /// Draws nothing unless the server runs tournaments and a state has arrived. Any click
        /// opens the panel; the Help click also switches to the rules tab.
        /// </summary>
        public void DrawArenaButton(Rect rect)
        {
            var hub = Hub;
            if (hub == null || !hub.Model.ServerHasTournaments || hub.Model.State == null)
                return;

            var chosen = arenaButton.Draw(rect, true);
            ArenaButton.Activity(rect, hub.Model.Notice() != null, hub.Model.ArenaLine);
            if (chosen == ArenaButton.Clicked.None)
                return;

            if (chosen == ArenaButton.Clicked.Help)
            {
                // Pinning the id stops DrawOverview from resetting the tab, so the rules stay
                // shown after this click.
                rulesChosenFor = hub.Model.State.id;
                showRules = true;
            }

            hub.PanelOpen = true;
        }

        static bool IsOpen(TournamentHub hub)
            => hub != null && hub.PanelOpen && hub.Model.State != null;

        public void HideMouseFromArena()
        {
            // Saves the position only once. A second call while hidden would otherwise save the
            // off-screen point and lose the real one.
            if (!IsOpen(Hub) || hiddenMouse.HasValue)
                return;

            hiddenMouse = Event.current.mousePosition;
            // A point far off-screen, so hover checks on widgets under the panel fail.
            Event.current.mousePosition = new Vector2(-10000f, -10000f);
        }

        /// <summary>
        /// Returns true only when the panel was drawn this call.
        /// </summary>
        public bool DrawOverArena()
        {
            // The mouse is restored before the open check, so it comes back even if the panel
            // closed since it was hidden.
            if (hiddenMouse.HasValue)
            {
                Event.current.mousePosition = hiddenMouse.Value;
                hiddenMouse = null;
            }

            var hub = Hub;
            if (!IsOpen(hub))
                return false;

            // Resets to Unity's default skin. The half-transparent black filler then dims
            // everything behind the panel.
            GUI.skin = null;
            GUI.color = new Color(1f, 1f, 1f, 0.50f);
            GUI.DrawTexture(
                new Rect(0, 0, Screen.width, Screen.height),
                ResourceManager.LoadTexture("Shared/blackFiller")
            );
            // Resets the tint so later drawing isn't half transparent.
            GUI.color = Color.white;

            // MakeStyles copies font sizes from styles, so it runs after Refresh.
            styles.Refresh();
            MakeStyles();

            var model = hub.Model;
            float h = H;
            float w = Screen.width;

            // The card starts just below the lobby menu and is at least half the screen tall. For
            // example, with h = 1000 and top = 120, the height is max(500, 720 - 120) = 600.
            float top = LobbyMenu.getMenuRect().yMax + h * 0.015f;
            var card = new Rect(w * 0.03f, top, w * 0.94f, Mathf.Max(h * 0.50f, h * 0.72f - top));
            new ScrollsFrame(card)
                .AddNinePatch(ScrollsFrame.Border.DARK_CURVED, NinePatch.Patches.CENTER)
                .Draw();

            // Insets the body 2% of the width on each side, 2.2% of the height at the top and 2%
            // at the bottom.
            var body = new Rect(card.x + w * 0.02f, card.y + h * 0.022f, card.width - w * 0.04f, card.height - h * 0.042f);

            // A running tournament has no checklist to show, so its header line
            // sits beside the title instead of under it.
            bool overview = !model.IsRunning;
            float row = PanelStyles.ButtonHeight * 0.9f;
            float header = Mathf.Max(PanelStyles.LineHeight(styles.Title), row);
            float gap = h * 0.03f;
            // A square close button in the body's top-right corner, with sides equal to 3% of the
            // screen height.
            var close = new Rect(body.xMax - gap, body.y, gap, gap);
            if (GUI.Button(close, string.Empty, closeButton))
            {
                App.AudioScript.PlaySFX("Sounds/hyperduck/UI/ui_button_click");
                hub.PanelOpen = false;
            }

            // Right limit for the status line, keeping it clear of the close button.
            float titleRight = close.x - w * 0.015f;
            var title = new GUIContent("Weekly tournament");
            float width = styles.Title.CalcSize(title).x;
            GUI.Label(new Rect(body.x, body.y, width, header), title, styles.Title);

            // yy tracks the next free y below the header and is passed on to the area drawn below.
            float yy = body.y + header + h * 0.012f;
            if (overview)
                yy = DrawFacts(new Rect(body.x, yy, body.width, 0f), TournamentFacts.For(model, Now)) + h * 0.018f;
            else
            {
                var status = new GUIContent(model.StatusLine(Now));
                // The room between the title and the close button. If the status fits there on one
                // line it sits beside the title; otherwise it wraps below as a paragraph, whose
                // returned height pushes yy down.
                var room = new Rect(body.x + width + w * 0.02f, body.y, titleRight - w * 0.015f - body.x - width - w * 0.02f, header);
                if (statusRight.CalcSize(status).x <= room.width)
                    GUI.Label(room, status, statusRight);
                else
                    yy += styles.Paragraph(new Rect(body.x, yy - h * 0.008f, body.width, 0f), status.text, styles.Text) + h * 0.004f;
            }

            var area = new Rect(body.x, yy, body.width, body.yMax - yy);
            if (model.IsRunning)
                DrawRunning(hub, area);
            else
                DrawOverview(hub, area);

            return true;
        }

        // --- Panel -------------------------------------------------------

        void MakeStyles()
        {
            // roundLabel doubles as the built-once flag: all six styles are created together on
            // the first call.
            if (roundLabel == null)
            {
                roundLabel = new GUIStyle(styles.Heading) { alignment = TextAnchor.LowerCenter };
                nameStyle = new GUIStyle(styles.Small) { richText = true, padding = new RectOffset() };
                winsStyle = new GUIStyle(nameStyle) { alignment = TextAnchor.LowerRight, fontStyle = FontStyle.Bold };
                matchState = new GUIStyle(styles.Dim) { padding = new RectOffset() };
                statusRight = new GUIStyle(styles.Text) { alignment = TextAnchor.MiddleRight, wordWrap = false };
                closeButton = ((GUISkin)ResourceManager.Load("_GUISkins/CloseButton")).button;
            }

            // Font sizes are copied every call so the derived styles follow the sizes styles has
            // after its Refresh.
            roundLabel.fontSize = styles.Small.fontSize;
            nameStyle.fontSize = styles.Small.fontSize;
            winsStyle.fontSize = styles.Small.fontSize;
            matchState.fontSize = styles.Caption.fontSize;
            statusRight.fontSize = styles.Text.fontSize;
        }

        // One tile per thing you need to know, side by side. Returns the y
        // just below them.
        float DrawFacts(Rect area, List<TournamentFact> facts)
        {
            // An empty list takes no space.
            if (facts.Count == 0)
                return area.y;

            float gap = H * 0.012f;
            float tileH = styles.TileHeight;
            // Tiles share the width equally after the gaps. For example, 3 facts in 900 px with a
            // 12 px gap give (900 - 24) / 3 = 292 px each.
            float w = (area.width - gap * (facts.Count - 1)) / facts.Count;
            for (int i = 0; i < facts.Count; i++)
                styles.Tile(new Rect(area.x + i * (w + gap), area.y, w, tileH), facts[i]);

            return area.y + tileH;
        }

        /// <summary>
        /// The selected tab is drawn as the primary button. Returns whether it was clicked.
        /// </summary>
        bool Tab(Rect rect, string label, bool selected)
            => selected ? styles.PrimaryButton(rect, label) : styles.Button(rect, label);

        // --- Overview: rules, prizes, entry, last bracket ------------------

        void DrawOverview(TournamentHub hub, Rect body)
        {
            var s = hub.Model.State;

            // For example, a body 1000 px wide gives 620 px for rules or bracket, a 30 px gap, and
            // 350 px for the entry card.
            float gap = body.width * 0.03f;
            var left = new Rect(body.x, body.y, body.width * 0.62f, body.height);
            var card = new Rect(left.xMax + gap, body.y, body.xMax - left.xMax - gap, body.height);

            DrawEntryCard(hub, card);

            // The last bracket gets its own tab once one exists.
            bool hasLast = s.matches != null && s.matches.Length != 0;
            // The default tab is chosen once per tournament id: rules when there is no previous
            // bracket or sign-up is open, otherwise the last bracket. Later clicks stick until the
            // id changes.
            if (rulesChosenFor != s.id)
            {
                rulesChosenFor = s.id;
                showRules = !hasLast || hub.Model.IsOpen;
            }

            if (hasLast)
            {
                var tabH = PanelStyles.ButtonHeight * 0.85f;
                var tabW = left.width * 0.30f;
                var tab = new Rect(left.x, left.y, tabW, tabH);
                if (Tab(tab, "How it works", showRules))
                    showRules = true;
                tab.x += tabW + H * 0.01f;
                if (Tab(tab, "Last bracket", !showRules))
                    showRules = false;

                // The tab row shrinks the left area so the content starts below it.
                left.yMin += tabH + H * 0.015f;
            }

            if (showRules)
                DrawRules(s, left);
            else
                DrawBracket(hub, left);
        }

        void DrawRules(TournamentState s, Rect area)
        {
            float y = area.y;
            // Rest captures y, so each call gives the space left after the sections already drawn.
            Rect Rest() => new Rect(area.x, y, area.width, area.yMax - y);

            float gap = H * 0.012f;

            y += styles.SectionHeading(Rest(), "Format");
            // Integer division rounds down: readySeconds = 150 reads as 2 minutes.
            y += styles.Paragraph(Rest(), "Single elimination: every match is best of 3, the final best of 5. A match starts as soon as both players are known; be ready within " + s.readySeconds / 60 + " minutes, or forfeit.", styles.Text) + gap;

            y += styles.SectionHeading(Rest(), "Entry");
            string fee = s.entryFee > 0 ? " and " + s.entryFee + " gold, refunded if you withdraw, miss check-in or the tournament is cancelled" : "";
            y += styles.Paragraph(Rest(), s.minRankedWins + (s.minRankedWins == 1 ? " ranked win" : " ranked wins") + fee + ". Check in with a saved deck of " + s.minDeck + "+ scrolls and up to " + s.maxSideboard + " sideboard scrolls.", styles.Text) + gap;

            // Three places, each with the necklace tooth its finish earns: the
            // winner takes what is left of the pool, the runner-up a quarter,
            // each semi-finalist an eighth.
            y += styles.SectionHeading(Rest(), "Prizes", "a place pays, and adds its tooth to your necklace, only with a match won by playing");
            // Integer division leaves any remainder with the winner. For example, pool 1001 gives
            // second 250, each semi 125, and first 1001 - 250 - 250 = 501. An empty pool shows the
            // shares in words instead.
            int second = s.pool / 4;
            int semi = s.pool / 8;
            int first = s.pool - second - 2 * semi;
            float third = area.width / 3f;
            Prize(new Rect(area.x, y, third, area.yMax - y), "ChatUI/win_first_icon", "Winner: gold tooth", s.pool > 0 ? first + " gold" : "half the pool");
            Prize(new Rect(area.x + third, y, third, area.yMax - y), "ChatUI/win_second_icon", "Runner-up: silver tooth", s.pool > 0 ? second + " gold" : "a quarter");
            Prize(new Rect(area.x + 2f * third, y, third, area.yMax - y), "ChatUI/win_third_icon", "Semi-finalists: bronze tooth", s.pool > 0 ? semi + " gold each" : "an eighth each");
        }

        // One prize: the tooth it awards, how it is won, and what it is worth.
        void Prize(Rect area, string icon, string place, string prize)
        {
            float dim = PanelStyles.LineHeight(styles.Dim);
            float small = PanelStyles.LineHeight(styles.Small);
            float need = dim + small;

            // Skipped entirely when there is no room for both lines.
            if (area.height < need)
                return;

            // The icon is 90% of the two-line height and centred vertically beside the text.
            float size = need * 0.9f;
            PanelStyles.Icon(new Rect(area.x, area.y + (need - size) / 2f, size, size), icon);

            var at = new Rect(area.x + size * 1.15f, area.y, area.width - size * 1.15f, dim);
            GUI.Label(at, place, styles.Dim);
            // The prize line overlaps the place line by 15% to keep the pair tight.
            at.y += dim * 0.85f;
            // Small is a shared style, so its colour is switched to gold only for this label and
            // then restored.
            var was = styles.Small.normal.textColor;
            styles.Small.normal.textColor = PanelStyles.Gold;
            GUI.Label(new Rect(at.x, at.y, at.width, small), prize, styles.Small);
            styles.Small.normal.textColor = was;
        }

        void DrawEntryCard(TournamentHub hub, Rect card)
        {
            var model = hub.Model;
            var s = model.State;
            // With no personal record, a blank TournamentMe leaves every flag false, so only
            // sign-up or schedule text applies.
            var me = s.me ?? new TournamentMe();
            var inner = Card(card);

            float h = H;

            // Everything below the heading, ending at what the card's buttons
            // will take.
            float y = inner.y;

            float btn = PanelStyles.ButtonHeight;
            bool open = model.IsOpen;
            // Sign-up is offered only while open, not yet signed up, and with no unmet
            // requirement.
            bool signUp = open && !me.signedUp && string.IsNullOrEmpty(me.requirement);
            bool deck = open && me.signedUp && !me.checkedIn && s.state == "CHECKIN";
            bool viewing = open && me.checkedIn && me.deck != null;
            bool withdraw = open && me.signedUp;
            int buttons = (signUp ? 1 : 0) + (deck ? 1 : 0) + (viewing ? 1 : 0) + (withdraw ? 1 : 0);
            // The button stack is one button plus 1.2 button heights per extra button, plus a
            // margin. For example, with btn = 40, two buttons take 88 + 0.01h. The text stops
            // above it.
            float buttonsHeight = buttons == 0 ? 0f : btn + (buttons - 1) * btn * 1.2f + h * 0.01f;
            float textBottom = inner.yMax - buttonsHeight;

            Rect Rest() => new Rect(inner.x, y, inner.width, textBottom - y);

            y += styles.SectionHeading(Rest(), "Your entry");

            // The first matching case wins: an unmet requirement, then checked in, signed up, open
            // sign-up, and finally the schedule.
            string status;
            if (!string.IsNullOrEmpty(me.requirement))
                status = me.requirement;
            else if (me.checkedIn)
                status = "You are checked in with <b>" + me.deckName + "</b>. Good luck!";
            else if (me.signedUp)
                status = s.state == "CHECKIN"
                    ? "You are signed up. <b>Check in now</b>: build your deck and sideboard in the deck builder."
                    : "You are signed up. Check-in opens in " + TournamentModel.Clock(model.SecondsUntil(s.checkinAt, Now)) + ": come back then to pick your deck.";
            else if (model.IsOpen)
                status = "Sign-up is open. Join this week's bracket and play for the prize pool!";
            else
            {
                long until = model.SecondsUntil(s.signupAt, Now);
                // A startsAt of 0 or less is shown as no tournament being scheduled. A sign-up
                // time already past reads as "soon".
                status = s.startsAt <= 0
                    ? "No tournament is scheduled yet."
                    : until > 0 ? "Sign-up opens " + TournamentModel.Clock(until) + " from now." : "Sign-up opens soon.";
            }

            y += styles.Paragraph(Rest(), status, styles.Text) + h * 0.012f;

            string outcome = model.Outcome();
            if (outcome != null)
                y += styles.Paragraph(Rest(), "<color=#F7D680>" + outcome + "</color>", styles.Text) + h * 0.008f;

            // The note is the last text, so its height isn't added to y.
            if (!string.IsNullOrEmpty(s.note))
                styles.Paragraph(Rest(), "Last tournament: " + s.note, styles.DimText);

            if (buttons == 0)
                return;

            // Buttons stack upward from the card's bottom, with withdraw lowest. The sign-up,
            // check-in and view buttons all use the slot just above it.
            var at = new Rect(inner.x, inner.yMax - btn, inner.width, btn);

            if (withdraw)
            {
                if (styles.Button(at, s.entryFee > 0 ? "Withdraw (fee refunded)" : "Withdraw"))
                    hub.Withdraw();
                at.y -= btn * 1.2f;
            }

            if (signUp && styles.PrimaryButton(at, s.entryFee > 0 ? "Sign up (" + s.entryFee + " gold)" : "Sign up"))
                ConfirmSignUp(hub, s.entryFee);

            if (deck && styles.PrimaryButton(at, "Check in"))
                hub.OpenDeckBuilder(TournamentDeckMode.CheckIn);

            if (viewing && styles.Button(at, "View your deck"))
                hub.OpenDeckBuilder(TournamentDeckMode.View);
        }

        /// <summary>
        /// Draws a light framed sub-card and returns its inner area: 3.5% of the height in from
        /// each side, 2.8% from the top and 2.5% from the bottom.
        /// </summary>
        static Rect Card(Rect card)
        {
            new ScrollsFrame(card)
                .AddNinePatch(ScrollsFrame.Border.LIGHT_CURVED, NinePatch.Patches.CENTER)
                .Draw();

            float x = H * 0.035f;
            float y = H * 0.028f;
            return new Rect(card.x + x, card.y + y, card.width - 2f * x, card.height - y - H * 0.025f);
        }

        // Signing up trusts the click to spend the entry fee, so a paid entry
        // asks first; a free one is a single click.
        static void ConfirmSignUp(TournamentHub hub, int fee)
        {
            // A free entry signs up at once with no popup.
            if (fee <= 0)
            {
                hub.SignUp();
                return;
            }

            // Only the OK callback signs up. Cancel has no callback.
            App.Popups.ShowOkCancel(
                new OkCancelCallback(_ => hub.SignUp(), null),
                "tournamentsignup",
                "Sign up",
                "Sign up for the weekly tournament? " + fee + " gold goes into the prize pool now. You get it back if you withdraw before the start, don't check in, or the tournament is cancelled.",
                "Sign up",
                "Cancel"
            );
        }

        // --- Running / ended: your match and the whole bracket -------------

        void DrawRunning(TournamentHub hub, Rect body)
        {
            float gap = body.width * 0.025f;
            // The bracket takes 69% of the width and the match card takes the rest, less the gap.
            var card = new Rect(body.x + body.width * 0.69f + gap, body.y, body.width * 0.31f - gap, body.height);

            DrawBracket(hub, new Rect(body.x, body.y, body.width * 0.69f, body.height));
            DrawMatchCard(hub, card);
        }

        void DrawMatchCard(TournamentHub hub, Rect cardRect)
        {
            var model = hub.Model;
            // A missing record reads as not signed up and not eliminated.
            var me = model.Me ?? new TournamentMe();
            var m = model.MyMatch;
            var inner = Card(cardRect);

            float h = H;
            float y = inner.y;
            Rect Rest() => new Rect(inner.x, y, inner.width, inner.yMax - y);

            if (m == null)
            {
                y += styles.SectionHeading(Rest(), "Your match");

                // With no profile name, the knockout line is left out and only the general text
                // shows.
                string knocked = me.eliminated ? model.Knockout(App.MyProfile?.ProfileInfo?.name) : null;
                styles.Paragraph(Rest(),
                    me.eliminated
                        ? (knocked == null ? "" : knocked + " ") + "You are out of this tournament. Keep watching: the games in play have a Watch button."
                        : (me.signedUp ? "You weren't checked in, so you aren't in the bracket." : "You aren't in this tournament. Watch its games from the bracket."),
                    styles.Text);
                return;
            }

            y += styles.SectionHeading(Rest(), model.RoundName(m.round));
            GUI.Label(new Rect(inner.x, y, inner.width, PanelStyles.LineHeight(styles.Dim)), "Best of " + m.bestOf, styles.Dim);
            y += PanelStyles.LineHeight(styles.Dim) + h * 0.01f;

            // With no opponent yet, the score row is replaced by a waiting line.
            if (me.opponent == null)
                y += styles.Paragraph(Rest(), "Waiting for your opponent's match to finish.", styles.Text);
            else
            {
                float scoreH = PanelStyles.LineHeight(styles.Big);
                var third = inner.width / 3f;
                GUI.Label(new Rect(inner.x, y, third, scoreH), "you", styles.Caption);
                GUI.Label(new Rect(inner.x + third, y, third, scoreH), me.wins + " - " + me.losses, styles.Big);
                GUI.Label(new Rect(inner.x + 2f * third, y, third, scoreH), me.opponent, styles.Caption);
                y += scoreH + h * 0.012f;

                // The game number and who starts are hidden while the match is still WAITING.
                if (m.state != "WAITING")
                    y += styles.Paragraph(Rest(), "Game " + me.gameNo + ": " + (me.startsFirst ? "you start." : me.opponent + " starts."), styles.Text) + h * 0.006f;

                if (m.state == "STARTING" || m.state == "PLAYING")
                    y += styles.Paragraph(Rest(), "Your game is starting.", styles.Text);
                else if (me.readyBy > 0 && me.ready)
                    y += styles.Paragraph(Rest(), me.opponentReady ? "Starting..." : "You are ready; waiting for " + me.opponent + ".", styles.Text);
            }

            // The buttons, ending just above what is written for this game, so
            // the "Ready" clock never lands on top of the lines above it,
            // whatever the window's size.
            float btn = PanelStyles.ButtonHeight;
            var at = new Rect(inner.x, inner.yMax - btn, inner.width, btn);
            // While a ready check is pending for you, the Ready button takes the bottom slot and a
            // countdown tile sits above it. The fact's last argument is true when under a minute
            // is left.
            if (me.readyBy > 0 && !me.ready)
            {
                long left = model.SecondsUntil(me.readyBy, Now);

                if (styles.PrimaryButton(at, "Ready"))
                    hub.Ready();

                var missedLine = new TournamentFact("Be ready within", TournamentModel.Clock(left), false, left < 60);
                float tileH = PanelStyles.LineHeight(styles.Caption) + PanelStyles.LineHeight(styles.Big) + h * 0.04f;
                var tile = new Rect(inner.x, at.y - h * 0.012f - tileH, inner.width, tileH);
                // The tile would reach up into the text drawn above.
                if (tile.y < y)
                {
                    // No room for a tile on a small screen: keep the clock,
                    // as one line rather than on top of the text.
                    float line = PanelStyles.LineHeight(styles.Small);
                    tile = new Rect(inner.x, at.y - line - h * 0.008f, inner.width, line);
                    GUI.Label(tile, "Be ready within " + missedLine.Value + ", or you forfeit.", styles.Small);
                }
                else
                    styles.Tile(tile, missedLine);

                // The next button goes above the clock, whichever form it took.
                at.y = tile.y;
            }

            // Steps up 1.25 button heights. If that would overlap the text, the swap/view button
            // is left out rather than drawn over it.
            at.y -= btn * 1.25f;
            if (at.y <= y)
                return;

            // Swapping with the sideboard takes precedence. Otherwise a saved deck can still be
            // viewed.
            if (me.canSwap && styles.Button(at, "Swap with your sideboard"))
                hub.OpenDeckBuilder(TournamentDeckMode.Swap);
            else if (!me.canSwap && me.deck != null && styles.Button(at, "View your deck"))
                hub.OpenDeckBuilder(TournamentDeckMode.View);
        }

        // The one elimination tree: rounds as columns, a line from each match
        // to the one its winner plays next, your own match marked, and a Watch
        // button on whatever is being played. When the bracket is taller than
        // the space it gets, it is scrolled.
        void DrawBracket(TournamentHub hub, Rect area)
        {
            var model = hub.Model;
            var matches = model.State.matches;
            if (matches == null || matches.Length == 0)
                return;

            float h = H;
            // Each row is 1.08 lines tall, and dividers are at least 3 px. A box holds two player
            // rows and a state row, so its height is 3 lines plus 2 dividers.
            float line = PanelStyles.LineHeight(nameStyle) * 1.08f;
            float divider = Mathf.Max(3f, line * 0.25f);
            float height = 3f * line + 2f * divider;
            float labelH = PanelStyles.LineHeight(roundLabel) + h * 0.008f;
            // Nothing is drawn unless there is room for the round labels and at least 1.2 boxes.
            if (area.height < labelH + height * 1.2f)
                return;

            var board = new Rect(area.x, area.y + labelH, area.width, area.height - labelH);

            float needed = BracketLayout.NeededHeight(matches, height);
            bool scrolled = needed > board.height;
            // When scrolling, the content rect starts at the scroll view's origin and is 20 px
            // narrower to leave room for the scrollbar.
            var drawn = scrolled ? new Rect(0f, 0f, board.width - 20f, needed) : board;

            int rounds = model.Rounds;
            // Columns are sized from the drawn width, so the round labels line up with the
            // scrolled columns. The labels are drawn outside the scroll view so they stay visible
            // while scrolling.
            float columnW = drawn.width / rounds;

            for (int r = 1; r <= rounds; r++)
                GUI.Label(new Rect(area.x + columnW * (r - 1), area.y, columnW, labelH), model.RoundName(r), roundLabel);

            if (scrolled)
                scrollBracket = GUI.BeginScrollView(board, scrollBracket, drawn);

            // Both results are keyed by match id. next maps each match to the one its winner
            // plays.
            var rects = BracketLayout.Place(matches, drawn, height);
            var next = BracketLayout.Next(matches);

            // The lines drawn first, so the match boxes sit over them.
            foreach (var slot in next)
            {
                var fed = model.Match(slot.Key);
                // The link brightens once the feeding match has a winner.
                Link(rects[slot.Key], rects[slot.Value], fed != null && !string.IsNullOrEmpty(fed.winner));
            }

            // 0 when you have no record. Otherwise it is the match id to frame as yours.
            int mine = model.Me == null ? 0 : model.Me.match;
            string me = App.MyProfile?.ProfileInfo?.name;
            foreach (var m in matches)
                DrawMatch(hub, m, rects[m.id], m.id == mine, me, line, divider);

            if (scrolled)
                GUI.EndScrollView();
        }

        // A gold elbow from one match to the next; brighter once the first
        // match is decided.
        static void Link(Rect from, Rect to, bool decided)
        {
            // The line is drawn as three fills: across from the source box to the midpoint, up or
            // down at the midpoint, then across into the next box.
            float alpha = decided ? 0.7f : 0.3f;
            // At least 1 px thick, so the lines stay visible on small windows.
            float thick = Mathf.Max(1f, H * 0.002f);
            float mid = (from.xMax + to.x) / 2f;
            float fromY = from.center.y;
            float toY = to.center.y;
            var color = new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, alpha);

            PanelStyles.Fill(new Rect(from.xMax, fromY - thick / 2f, mid - from.xMax, thick), color);
            PanelStyles.Fill(new Rect(mid - thick / 2f, Mathf.Min(fromY, toY) - thick / 2f, thick, Mathf.Abs(toY - fromY) + thick), color);
            PanelStyles.Fill(new Rect(mid, toY - thick / 2f, to.x - mid, thick), color);
        }

        // One match drawn on the elimination tree: both sides with the games
        // they won, the winner in gold, your own match framed, and a line on
        // what the match is doing. A match with a game in play can be Watched
        // from here.
        void DrawMatch(TournamentHub hub, TournamentMatch m, Rect rect, bool mine, string me, float line, float pad)
        {
            const float divider = 1f;
            // Your match gets a thicker gold frame; others get a 1 px muted one.
            float border = mine ? Mathf.Max(2f, H * 0.003f) : divider;

            PanelStyles.Fill(rect, mine ? new Color(0.24f, 0.19f, 0.11f, 0.95f) : new Color(0.07f, 0.06f, 0.05f, 0.9f));
            var frame = mine ? PanelStyles.Gold : new Color(0.55f, 0.45f, 0.28f, 0.9f);
            PanelStyles.Fill(new Rect(rect.x, rect.y, rect.width, border), frame);
            PanelStyles.Fill(new Rect(rect.x, rect.yMax - border, rect.width, border), frame);
            PanelStyles.Fill(new Rect(rect.x, rect.y, border, rect.height), frame);
            PanelStyles.Fill(new Rect(rect.xMax - border, rect.y, border, rect.height), frame);

            float inset = Mathf.Max(6f, rect.width * 0.04f);
            // pad is the bracket's divider height, used as top padding so the rows match the
            // height the layout reserved.
            float y = rect.y + pad;

            for (int side = 0; side < 2; side++)
            {
                var name = m.players == null ? null : m.players[side];
                // A null name is still to be decided and an empty one is a bye; neither counts as
                // filled.
                string label = name == null ? "<i>to be decided</i>" : name.Length == 0 ? "<i>bye</i>" : name;
                bool filled = !string.IsNullOrEmpty(name);
                bool won = filled && m.winner == name;
                bool lost = filled && !string.IsNullOrEmpty(m.winner) && !won;

                // Empty or losing sides are greyed, the winner is gold, and your own name is
                // bright.
                Color color = !filled || lost ? new Color(0.6f, 0.55f, 0.47f)
                    : won ? PanelStyles.Gold
                    : name == me ? PanelStyles.Bright
                    : nameStyle.normal.textColor;

                var rowArea = new Rect(rect.x + inset, y + side * line, rect.width - 2f * inset, line);
                nameStyle.normal.textColor = color;
                GUI.Label(new Rect(rowArea.x, rowArea.y, rowArea.width * 0.82f, line),
                          won ? "<b>" + label + "</b>" : label, nameStyle);
                // nameStyle is shared by every row, so its colour is reset after each label.
                nameStyle.normal.textColor = styles.Small.normal.textColor;

                winsStyle.normal.textColor = color;
                // Game wins are shown only for real players.
                if (m.wins != null && filled)
                    GUI.Label(rowArea, m.wins[side].ToString(), winsStyle);
            }

            PanelStyles.Rule(new Rect(rect.x + inset, y + line, rect.width - 2f * inset, divider), 0.2f);

            // Watch appears only for a PLAYING match with a positive game id. The state line is
            // then narrowed by 34% of the box to make room for the 32% button.
            bool canWatch = m.state == "PLAYING" && m.gameId > 0;
            var state = new Rect(rect.x + inset, y + 2f * line,
                                 rect.width - 2f * inset - (canWatch ? rect.width * 0.34f : 0f), line);
            // Matches that need attention (a ready check or a game in play) get a bright state
            // line.
            matchState.normal.textColor = m.state == "READY_CHECK" || m.state == "PLAYING"
                ? PanelStyles.Bright : styles.Dim.normal.textColor;
            GUI.Label(state, StateText(hub.Model, m), matchState);

            if (canWatch && GUI.Button(
                new Rect(rect.xMax - inset - rect.width * 0.32f, state.y, rect.width * 0.32f, line),
                new GUIContent(" Watch", ResourceManager.LoadTexture("Shared/spectate_eye")),
                styles.ButtonStyle))
                hub.Spectate(m.gameId);
        }

        // What the match is doing, in one line.
        static string StateText(TournamentModel model, TournamentMatch m)
        {
            switch (m.state)
            {
                case "READY_CHECK":
                    // The countdown runs to the match's readyBy time.
                    return "game " + m.gameNo + ": ready check " + TournamentModel.Clock(model.SecondsUntil(m.readyBy, Now));
                case "STARTING":
                    return "game " + m.gameNo + " starting";
                case "PLAYING":
                    return "game " + m.gameNo + " in play";
                case "DONE":
                    // Uses the model's reason when it has one. Otherwise it shows the format if
                    // there is a winner, or "nobody won" if not.
                    return TournamentModel.HowDecided(m) ?? (m.winner != null ? "best of " + m.bestOf : "nobody won");
                default:
                    return "best of " + m.bestOf;
            }
        }
    }
}
