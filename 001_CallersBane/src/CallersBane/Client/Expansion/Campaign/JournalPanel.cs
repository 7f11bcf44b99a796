/*
 * Draws a campaign journal: a book button with one diamond mark per goal, and an open-book overlay
 * with goals on one page and the road's seat, allies and enemies on the other. JournalPanel
 * creates its GUIStyles lazily. Draw must call Prepare before any page is drawn, because Prepare
 * creates the styles and resets their font sizes from the book height each frame. DrawGoals may
 * then shrink those sizes until the goals fit. Goal prose is parsed into a cached JournalText per
 * distinct string, which separates plain runs from braced place mentions and wraps words into
 * rectangles. Clicking a hovered mention closes the journal and passes the place id to the
 * showPlace callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    internal sealed class JournalPanel
    {
        private const string ClosedBook = "DeckBuilder/loaddeck_spellbook";
        private const string OpenBook = "DeckBuilder/spellbook__base";
        private const string Tick = "LobbyMenu/tickmark";
        private const string Lock = "Store/lock";
        /// <summary>
        /// Number of diamonds drawn under a closed seat. The label beside them spells the count out
        /// in words as a fixed string.
        /// </summary>
        private const int SeatGoals = 2;
        /// <summary>
        /// Seconds the overlay takes to fade in. Diamond also uses it as an inset fraction: 0.15 +
        /// 0.7 + 0.15 = 1, which centres the inner square.
        /// </summary>
        private const float FadeIn = 0.15f;
        private static readonly Color Ink = new Color(0.24f, 0.15f, 0.08f);
        private static readonly Color FadedInk = new Color(0.24f, 0.15f, 0.08f, 0.72f);
        private static readonly Color DoneInk = new Color(0.2f, 0.36f, 0.12f);
        private static readonly Color PlaceInk = new Color(0.11f, 0.29f, 0.43f);
        private readonly Tournament.PanelStyles styles;
        /// <summary>
        /// Parsed goal texts keyed by their exact string. Entries are added for each new string and
        /// never removed.
        /// </summary>
        private readonly Dictionary<string, JournalText> texts = new Dictionary<string, JournalText>(System.StringComparer.Ordinal);
        private readonly WorldMap map;
        private readonly Action<string> showPlace;
        /// <summary>
        /// All seven styles stay null until the first Prepare call.
        /// </summary>
        private GUIStyle heading;
        private GUIStyle title;
        private GUIStyle text;
        private GUIStyle note;
        private GUIStyle close;
        private GUIStyle word;
        private GUIStyle placeName;
        private bool open;
        /// <summary>
        /// Real time of the last closed-to-open change, read by Draw to ramp the fade.
        /// </summary>
        private float openedAt;

        public JournalPanel(Tournament.PanelStyles styles, WorldMap map, Action<string> showPlace)
        {
            this.styles = styles;
            this.map = map;
            this.showPlace = showPlace;
        }

        /// <summary>
        /// The time is recorded only on a false-to-true change, so setting Open to true while
        /// already open does not restart the fade.
        /// </summary>
        public bool Open { get => open; set { if (value && !open) openedAt = Time.realtimeSinceStartup; open = value; } }

        /// <summary>
        /// Returns the x where the row of marks starts, so the row ends half a mark left of the
        /// button. For example, height 30 gives size 10.2 and gap 3.06; two goals start at x - 5.1
        /// - 26.52 + 3.06 = x - 28.56.
        /// </summary>
        public static float MarksLeft(Rect button, int goals)
        {
            float size = MarkSize(button);
            float gap = size * 0.3f;
            return button.x - size * 0.5f - goals * (size + gap) + gap;
        }

        /// <summary>
        /// Marks are a third of the button height but never under 10 px.
        /// </summary>
        private static float MarkSize(Rect button) => Mathf.Max(10, button.height * 0.34f);

        public void DrawButton(Rect rect, CampaignRoad road)
        {
            // A null road or null goals list draws no marks, and the tooltip reads "0 of 0".
            var goals = road?.goals ?? new CampaignGoal[0];
            var hover = rect.Contains(Event.current.mousePosition);
            var was = GUI.color;
            // The icon is dimmed unless it is hovered or the journal is open.
            GUI.color = hover || open ? Color.white : new Color(0.86f, 0.86f, 0.86f);
            if (hover || open)
                Tournament.PanelStyles.Fill(new Rect(rect.x - 3, rect.y + 2, rect.width + 6, rect.height - 4),
                    new Color(Tournament.PanelStyles.Gold.r, Tournament.PanelStyles.Gold.g, Tournament.PanelStyles.Gold.b, open ? 0.35f : 0.18f));
            Tournament.PanelStyles.Icon(rect, ClosedBook);
            GUI.color = was;
            var size = MarkSize(rect);
            var gap = size * 0.3f;
            var x = MarksLeft(rect, goals.Length);
            var y = rect.center.y - size / 2;
            foreach (var goal in goals)
            {
                Diamond(new Rect(x, y, size, size), goal.done);
                x += size + gap;
            }
            if (hover)
                App.Tooltip.setText("Journal: " + goals.Count(g => g.done) + " of " + goals.Length + " goals done");
            // An invisible button drawn over the icon catches clicks on the whole rect.
            if (GUI.Button(rect, GUIContent.none, GUIStyle.none))
            {
                App.AudioScript.PlaySFX("Sounds/hyperduck/UI/ui_button_click");
                Open = !open;
            }
        }

        private void DrawClose(Rect book)
        {
            if (close == null)
            {
                close = new GUIStyle();
                close.normal.background = ResourceManager.LoadTexture("ChatUI/close");
                close.hover.background = close.active.background = ResourceManager.LoadTexture("ChatUI/close_mouserover");
            }
            // The close button is 7.5% of the book height, set in from the top-right corner.
            var size = book.height * 0.075f;
            if (GUI.Button(new Rect(book.x + book.width * 0.955f - size, book.y + book.height * 0.04f, size, size), GUIContent.none, close))
            {
                App.AudioScript.PlaySFX("Sounds/hyperduck/UI/ui_button_click");
                Open = false;
            }
        }

        /// <summary>
        /// Returns the area the journal claims this frame, so the caller can keep input off the
        /// map. Returns Rect.zero when closed or when the model has no road.
        /// </summary>
        public Rect Draw(HudLayout layout, CampaignModel model)
        {
            var road = model.Road;
            if (!open || road == null)
                return Rect.zero;
            var e = Event.current;
            var book = layout.Journal;
            // A click on the map outside the book, or Escape, closes the journal and consumes the
            // event. It still returns the map rect, so the click does not reach the map this
            // frame.
            if ((e.type == EventType.MouseDown && layout.Map.Contains(e.mousePosition) && !book.Contains(e.mousePosition))
                || (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape))
            {
                Open = false;
                e.Use();
                return layout.Map;
            }
            // Must run before any drawing, since the styles are null until then. It also undoes
            // the previous frame's shrinking.
            Prepare(book.height);
            var was = GUI.color;
            // Alpha ramps from 0 to 1 over FadeIn. For example, 0.075 s after opening it is 0.5,
            // and every helper below scales its own alpha by GUI.color.a.
            GUI.color = new Color(1, 1, 1, Mathf.Clamp01((Time.realtimeSinceStartup - openedAt) / FadeIn));
            Tournament.PanelStyles.Fill(layout.Map, new Color(0, 0, 0, 0.5f * GUI.color.a));
            GUI.DrawTexture(book, ResourceManager.LoadTexture(OpenBook), ScaleMode.StretchToFill);
            DrawGoals(layout.JournalPage(false), road.goals ?? new CampaignGoal[0]);
            DrawStanding(layout.JournalPage(true), model, road);
            DrawClose(book);
            GUI.color = was;
            return layout.Map;
        }

        private void DrawGoals(Rect page, CampaignGoal[] goals)
        {
            var top = PageHeading(page, "Goals");
            var line = LineHeight(title);
            var gem = line * 1.5f;
            var width = page.width - gem;
            // Shrinks fonts one step at a time while the goals overflow the page, stopping once
            // the text size reaches 9. Because Prepare resets the sizes, this repeats every frame.
            while (text.fontSize > 9 && top + goals.Sum(g => GoalHeight(g, width)) > page.yMax)
                Shrink();
            foreach (var goal in goals)
            {
                var row = new Rect(page.x, top, page.width, GoalHeight(goal, width));
                // An empty checkbox is drawn for every goal, and done goals get a tick on top.
                Box(new Rect(row.x + line * 0.1f, top + line * 0.12f, line * 0.8f, line * 0.8f));
                if (goal.done)
                {
                    var c = GUI.color;
                    // Brightens the done green for the tick and keeps the current fade alpha.
                    GUI.color = new Color(DoneInk.r * 1.6f, DoneInk.g * 1.6f, DoneInk.b * 1.6f, c.a);
                    Tournament.PanelStyles.Icon(new Rect(row.x + line * 0.05f, top - line * 0.3f, line * 1.25f, line * 1.25f), Tick);
                    GUI.color = c;
                }
                title.normal.textColor = goal.done ? DoneInk : Ink;
                GUI.Label(new Rect(row.x + gem, top, width, line), goal.title, title);
                // The goal prose starts one title line below the title, in the current text size.
                DrawText(new Vector2(row.x + gem, top + line), width, goal.text, goal.done, text.fontSize);
                top += row.height;
            }
        }

        private float GoalHeight(CampaignGoal goal, float width)
        {
            Lay(goal.text, width, text.fontSize, out var height);
            // Height is the title line plus the wrapped prose plus 0.7 of a text line as spacing.
            // It must use the same width and font size that DrawGoals draws with, or the fit test
            // goes wrong.
            return LineHeight(title) + height + LineHeight(text) * 0.7f;
        }

        /// <summary>
        /// Lays out the prose at `at`, draws it, and returns its height. Hit testing uses the mouse
        /// position relative to `at` because piece rects are local.
        /// </summary>
        private float DrawText(Vector2 at, float width, string goal, bool done, int fontSize)
        {
            var pieces = Lay(goal, width, fontSize, out var height);
            var local = Event.current.mousePosition - at;
            // Only pieces that name a place can be hovered.
            var over = pieces.FirstOrDefault(p => p.Run.Place != null && p.Rect.Contains(local));
            // Underline alpha, dimmed to 0.72 for done goals to match the faded ink.
            var was = GUI.color.a * (done ? 0.72f : 1);
            foreach (var piece in pieces)
            {
                var pieceRect = new Rect(at.x + piece.Rect.x, at.y + piece.Rect.y, piece.Rect.width, piece.Rect.height);
                var style = piece.Run.Bold ? placeName : word;
                style.normal.textColor = piece.Run.Place == null
                    ? (done ? FadedInk : Ink)
                    : new Color(PlaceInk.r, PlaceInk.g, PlaceInk.b, done ? 0.72f : 1);
                GUI.Label(pieceRect, piece.Text, style);
                // Every piece sharing the hovered mention's Link is underlined. This includes a
                // name wrapped onto two lines and its land suffix. Plain pieces have Link -1, so
                // they never match.
                if (over != null && piece.Run.Link == over.Run.Link)
                    Tournament.PanelStyles.Fill(new Rect(pieceRect.x, pieceRect.yMax - pieceRect.height * 0.12f, pieceRect.width, Mathf.Max(1, pieceRect.height * 0.06f)),
                        new Color(PlaceInk.r, PlaceInk.g, PlaceInk.b, was));
            }
            if (over == null)
                return height;
            // The tooltip and click handling run only while a mention is hovered. A left MouseDown
            // is consumed, and the journal closes before the callback runs.
            App.Tooltip.setText("Show on the map");
            var e = Event.current;
            if (e.type == EventType.MouseDown && e.button == 0)
            {
                e.Use();
                App.AudioScript.PlaySFX("Sounds/hyperduck/UI/ui_button_click");
                Open = false;
                showPlace?.Invoke(over.Run.Place);
            }
            return height;
        }

        private List<JournalPiece> Lay(string goal, float width, int fontSize, out float height)
        {
            // Null prose is treated as empty text, giving no pieces and zero height.
            goal = goal ?? "";
            if (!texts.TryGetValue(goal, out var journal))
                texts[goal] = journal = new JournalText(goal, map);
            // The shared word styles are set to the requested size before measuring, so the
            // measure callback returns widths in that size.
            word.fontSize = placeName.fontSize = fontSize;
            return journal.Lay(width, LineHeight(word), (s, bold) => (bold ? placeName : word).CalcSize(new GUIContent(s)).x, out height);
        }

        private void DrawStanding(Rect page, CampaignModel model, CampaignRoad road)
        {
            var story = road.story;
            var top = PageHeading(page, "The road");
            if (story == null)
                return;
            // Counts every done goal. Goals beyond SeatGoals just keep both diamonds filled.
            var done = road.goals?.Count(g => g.done) ?? 0;
            var gem = page.height * 0.22f;
            var at = new Rect(page.x, top, gem, gem);
            var was = GUI.color;
            // The lock is faded to 35% once the seat is open.
            if (story.seatOpen)
                GUI.color = new Color(was.r, was.g, was.b, was.a * 0.35f);
            Tournament.PanelStyles.Icon(at, Lock);
            GUI.color = was;
            var textLeft = at.xMax + gem * 0.2f;
            var textWidth = page.xMax - textLeft;
            var seatName = model.Node(story.seat)?.name;
            // The seat is written as a braced mention, "{id|name}" or "{id}", so it draws bold and
            // links to the map like prose mentions. The name then comes from the map when the
            // model has none.
            var height = DrawText(new Vector2(textLeft, top + gem * 0.08f), textWidth, "{" + story.seat + (seatName == null ? "" : "|" + seatName) + "}", false, title.fontSize);
            // The next line starts below the taller of the seat text and one title line.
            var y = top + gem * 0.08f + Mathf.Max(height, LineHeight(title));
            if (story.seatOpen)
            {
                note.normal.textColor = DoneInk;
                GUI.Label(new Rect(textLeft, y, textWidth, LineHeight(note)), "The way is open.", note);
            }
            else
            {
                var dot = LineHeight(note) * 0.55f;
                for (var i = 0; i < SeatGoals; i++)
                    Diamond(new Rect(textLeft + i * dot * 1.6f, y + (LineHeight(note) - dot) / 2, dot, dot), i < done);
                note.normal.textColor = FadedInk;
                var words = textLeft + SeatGoals * dot * 1.6f + dot * 0.4f;
                GUI.Label(new Rect(words, y, page.xMax - words, LineHeight(note)), "Opens on two goals done", note);
            }
            // Skips past the lock icon's height before the ally and enemy lists.
            top += gem + LineHeight(text) * 0.6f;
            // People returns the y below its list, which places the enemy list under the allies.
            top = People(page, top, "With you", story.allies);
            People(page, top, "Against you", story.enemies);
        }

        /// <summary>
        /// Draws a rule, a heading, then one gem-and-name row per id, and returns the y below. A
        /// null or empty list shows "No one yet" instead.
        /// </summary>
        private float People(Rect page, float y, string heading, string[] peoples)
        {
            Rule(page, y);
            note.normal.textColor = FadedInk;
            GUI.Label(new Rect(page.x, y, page.width, LineHeight(note)), heading, note);
            y += LineHeight(note);
            var row = LineHeight(title) * 1.15f;
            if (peoples == null || peoples.Length == 0)
            {
                text.normal.textColor = FadedInk;
                GUI.Label(new Rect(page.x, y, page.width, row), "No one yet", text);
                return y + row + LineHeight(text) * 0.4f;
            }
            foreach (var id in peoples)
            {
                // The gem colour comes from the id's faction via Faction, and the label from Name.
                ResourceIcon.DrawGem(new Rect(page.x, y + row * 0.1f, row * 0.8f, row * 0.8f), ResourceIcon.Of(Faction(id)));
                title.normal.textColor = Ink;
                GUI.Label(new Rect(page.x + row, y, page.width - row, row), Name(id), title);
                y += row;
            }
            return y + LineHeight(text) * 0.4f;
        }

        /// <summary>
        /// Returns the y where page content starts: below the heading, the rule and a 0.6-line gap.
        /// </summary>
        private float PageHeading(Rect page, string label)
        {
            heading.normal.textColor = Ink;
            var height = LineHeight(heading);
            GUI.Label(new Rect(page.x, page.y, page.width, height), label, heading);
            Rule(page, page.y + height + 2);
            return page.y + height + LineHeight(text) * 0.6f;
        }

        private static void Rule(Rect page, float y)
        {
            var was = GUI.color;
            // The rule spans the middle 84% of the page, 1 px high, at 35% ink scaled by the fade.
            Tournament.PanelStyles.Fill(new Rect(page.x + page.width * 0.08f, y, page.width * 0.84f, 1), new Color(Ink.r, Ink.g, Ink.b, 0.35f * was.a));
        }

        private static void Box(Rect r)
        {
            var ink = new Color(Ink.r, Ink.g, Ink.b, 0.75f * GUI.color.a);
            // Draws an outline from four strokes, each 9% of the width but at least 1 px.
            var stroke = Mathf.Max(1, r.width * 0.09f);
            Tournament.PanelStyles.Fill(new Rect(r.x, r.y, r.width, stroke), ink);
            Tournament.PanelStyles.Fill(new Rect(r.x, r.yMax - stroke, r.width, stroke), ink);
            Tournament.PanelStyles.Fill(new Rect(r.x, r.y, stroke, r.height), ink);
            Tournament.PanelStyles.Fill(new Rect(r.xMax - stroke, r.y, stroke, r.height), ink);
        }

        /// <summary>
        /// Rotates the GUI matrix 45 degrees about the centre and restores it afterwards. The
        /// square is 70% of r, so its rotated diagonal (0.7 × 1.414 ≈ 0.99) still fits in r.
        /// </summary>
        private static void Diamond(Rect r, bool done)
        {
            var was = GUI.matrix;
            GUIUtility.RotateAroundPivot(45, r.center);
            var ring = new Rect(r.x + r.width * FadeIn, r.y + r.height * FadeIn, r.width * 0.7f, r.height * 0.7f);
            Tournament.PanelStyles.Fill(ring, new Color(0, 0, 0, 0.65f * GUI.color.a));
            // The inner fill is inset 1 px to leave a dark rim. It is gold when done and muted
            // brown otherwise.
            Tournament.PanelStyles.Fill(new Rect(ring.x + 1, ring.y + 1, ring.width - 2, ring.height - 2),
                done ? new Color(Tournament.PanelStyles.Gold.r, Tournament.PanelStyles.Gold.g, Tournament.PanelStyles.Gold.b, GUI.color.a)
                     : new Color(0.35f, 0.3f, 0.24f, 0.85f * GUI.color.a));
            GUI.matrix = was;
        }

        private void Prepare(float bookHeight)
        {
            if (heading == null)
            {
                // Styles are copied from the panel styles once. Only their font sizes change after
                // that.
                heading = new GUIStyle(styles.Heading) { alignment = TextAnchor.MiddleCenter };
                title = new GUIStyle(styles.Small) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
                text = new GUIStyle(styles.Text) { wordWrap = true, alignment = TextAnchor.UpperLeft };
                note = new GUIStyle(styles.Small) { alignment = TextAnchor.MiddleLeft };
                word = new GUIStyle(styles.Text)
                {
                    wordWrap = false, richText = false, clipping = TextClipping.Overflow, alignment = TextAnchor.UpperLeft,
                    padding = new RectOffset(), margin = new RectOffset(), overflow = new RectOffset(),
                };
                placeName = new GUIStyle(word) { fontStyle = FontStyle.Bold };
            }
            // Sizes follow the book height with floors. For example, a 600 px book gives heading
            // 40, title 24 and text 20.
            heading.fontSize = Mathf.Max(14, Mathf.RoundToInt(bookHeight / 15));
            title.fontSize = Mathf.Max(11, Mathf.RoundToInt(bookHeight / 25));
            text.fontSize = Mathf.Max(10, Mathf.RoundToInt(bookHeight / 30));
            note.fontSize = text.fontSize;
        }

        private void Shrink()
        {
            // Text and note shrink by one, and the title keeps at least one point above the text.
            // For example, 24/20 becomes 23/19.
            text.fontSize--;
            note.fontSize = text.fontSize;
            title.fontSize = Mathf.Max(text.fontSize + 1, title.fontSize - 1);
        }

        private static float LineHeight(GUIStyle style) => Tournament.PanelStyles.LineHeight(style);

        public static string Name(string id)
        {
            switch (id)
            {
                case "kin": return "The Jarls' council";
                case "empire": return "The Empire";
                case "mire": return "Nuru's Mire";
                case "mudo": return "The Mudo";
                case "reavers": return "Thea's Reavers";
                case "tribes": return "The tribes of Dyrra";
                case "gravelocks": return "The Gravelocks";
                // Unknown ids are shown as the id itself.
                default: return id;
            }
        }

        public static string Faction(string id)
        {
            switch (id)
            {
                case "kin": return "GROWTH";
                case "empire": return "ORDER";
                case "mire":
                case "mudo": return "DECAY";
                case "tribes":
                case "reavers":
                case "gravelocks": return "ENERGY";
                // Unknown ids get null.
                default: return null;
            }
        }
    }

    /// <summary>
    /// A run of a goal's prose and the place it names.
    /// </summary>
    public sealed class JournalRun
    {
        /// <summary>
        /// Plain runs use place null and link -1.
        /// </summary>
        public JournalRun(string text, string place, int link, bool bold) { Text = text; Place = place; Link = link; Bold = bold; }

        /// <summary>
        /// What is shown.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// The place it names, or <c>null</c>.
        /// </summary>
        public string Place { get; }

        /// <summary>
        /// The mention's number, so a split name lights and opens as one.
        /// </summary>
        public int Link { get; }

        /// <summary>
        /// True only for a mention's name run. Plain text and the land suffix are not bold.
        /// </summary>
        public bool Bold { get; }
    }

    /// <summary>
    /// One word's rectangle.
    /// </summary>
    public sealed class JournalPiece
    {
        public JournalPiece(string text, JournalRun run, Rect rect) { Text = text; Run = run; Rect = rect; }
        public string Text { get; }
        public JournalRun Run { get; }
        public Rect Rect { get; }
    }

    /// <summary>
    /// A goal's prose with its place-names marked.
    /// </summary>
    public sealed class JournalText
    {
        /// <summary>
        /// Runs in text order, built once by the constructor.
        /// </summary>
        private readonly List<JournalRun> runs = new List<JournalRun>();

        /// <summary>
        /// Next mention number, counting from 0 for each resolved mention.
        /// </summary>
        private int links;

        /// <summary>
        /// Scans left to right for braced mentions. For example, "Reach {ford|the ford} now" gives
        /// plain "Reach ", a mention, then plain " now". A '{' with no later '}' leaves the rest,
        /// brace included, as plain text.
        /// </summary>
        public JournalText(string text, WorldMap map)
        {
            text = text ?? "";
            var at = 0;
            while (at < text.Length)
            {
                var open = text.IndexOf('{', at);
                var close = open < 0 ? -1 : text.IndexOf('}', open);
                if (close < 0) { Plain(text.Substring(at)); return; }
                Plain(text.Substring(at, open - at));
                Mention(text.Substring(open + 1, close - open - 1), map);
                at = close + 1;
            }
        }

        /// <summary>
        /// The goal's runs, in order.
        /// </summary>
        public IReadOnlyList<JournalRun> Runs => runs;

        /// <summary>
        /// Concatenates the run texts without braces, in the same order the runs are drawn.
        /// </summary>
        public string Plain() => string.Concat(runs.Select(r => r.Text));

        /// <summary>
        /// Each word in its rectangle, wrapped to the given width.
        /// </summary>
        public List<JournalPiece> Lay(float width, float lineHeight, Func<string, bool, float> measure, out float height)
        {
            var pieces = new List<JournalPiece>();
            // The width of a space is taken as the difference between two measured strings.
            var space = measure("x x", false) - measure("xx", false);
            var x = 0f;
            var line = 0;
            var any = false;
            foreach (var words in Words())
            {
                // A group holds touching pieces from different runs, such as a bold name and a
                // following comma. The whole group is placed on one line.
                var spaced = words.Sum(p => measure(p.Key, p.Value.Bold));
                // Breaks only when the line already has content. A group wider than the page on an
                // empty line stays there and overflows.
                if (x > 0 && x + space + spaced > width) { line++; x = 0; }
                else if (x > 0) x += space;
                foreach (var piece in words)
                {
                    var w = measure(piece.Key, piece.Value.Bold);
                    pieces.Add(new JournalPiece(piece.Key, piece.Value, new Rect(x, line * lineHeight, w, lineHeight)));
                    x += w;
                }
                any = true;
            }
            // No words gives zero height. Otherwise the height is one line height per line used.
            height = any ? (line + 1) * lineHeight : 0;
            return pieces;
        }

        /// <summary>
        /// Splits runs on spaces, where each space ends a group. For example, runs "the ", "Ford"
        /// and ", then" give groups [the], [Ford, ","] and [then]. Empty pieces from double or edge
        /// spaces are dropped.
        /// </summary>
        private List<List<KeyValuePair<string, JournalRun>>> Words()
        {
            var wrapped = new List<List<KeyValuePair<string, JournalRun>>>();
            var current = new List<KeyValuePair<string, JournalRun>>();
            foreach (var run in runs)
            {
                var split = run.Text.Split(' ');
                for (var i = 0; i < split.Length; i++)
                {
                    if (i > 0 && current.Count > 0) { wrapped.Add(current); current = new List<KeyValuePair<string, JournalRun>>(); }
                    if (split[i].Length > 0) current.Add(new KeyValuePair<string, JournalRun>(split[i], run));
                }
            }
            if (current.Count > 0) wrapped.Add(current);
            return wrapped;
        }

        private void Plain(string text)
        {
            // Empty text adds no run, so adjacent braces leave nothing between them.
            if (text.Length > 0)
                runs.Add(new JournalRun(text, null, -1, false));
        }

        private void Mention(string mark, WorldMap map)
        {
            // A mark is "id" or "id|label", split at the first bar.
            var bar = mark.IndexOf('|');
            var place = bar < 0 ? mark : mark.Substring(0, bar);
            var label = bar < 0 ? null : mark.Substring(bar + 1);
            var found = map?.Place(place);
            // An id the map does not resolve, or a null map, is drawn as plain text (the label if
            // given, else the id) with no link.
            if (found == null)
            {
                Plain(label ?? place);
                return;
            }
            var link = links++;
            // The name and its land suffix share one link number, so both underline and open
            // together.
            runs.Add(new JournalRun(label ?? found.Name, place, link, true));
            var land = map.LandName(found.Land);
            // The land is appended in brackets only when it is non-empty and differs from the
            // place's own name.
            if (!string.IsNullOrEmpty(land) && land != found.Name)
                runs.Add(new JournalRun(" (" + land + ")", place, link, false));
        }
    }
}
