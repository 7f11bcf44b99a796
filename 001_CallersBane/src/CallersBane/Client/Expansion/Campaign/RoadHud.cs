using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// The slim bar along the top of the map while a road is open: gold, the book, the idols, the boon and
    /// relics, a drawer listing the boon and every relic, and the way out that breaks the contract.
    /// </summary>
    internal sealed class RoadHud : IOkCancelCallback, IOkCallback, ICancelCallback
    {
        private const string AbandonPopup = "campaignabandon";

        private readonly PanelStyles styles;

        private static readonly Color Mended = new Color(0.55f, 1f, 0.45f);

        /// <summary>The label on the way out, which breaks the road.</summary>
        private const string BreakLabel = "Break the contract";

        private CampaignHub hub;
        private readonly Action viewDeck;
        private Vector2 drawerScroll;
        /// <summary>
        /// Room for five idols; rows outside it read as a zero rect.
        /// </summary>
        private readonly Rect[] idolRects = new Rect[5];

        /// <summary>
        /// The relic row's slot under each relic's id, plus one under "" for the shared extras slot — what
        /// the ticker needs to float each one's number up from wherever that relic actually sits.
        /// </summary>
        private readonly Dictionary<string, Rect> relicSlots = new Dictionary<string, Rect>();
        private short[] idolTypes;
        private string[] idolFiles;
        private GUIStyle number;
        private GUIStyle floating;

        public RoadHud(PanelStyles styles, Action viewDeck)
        {
            this.styles = styles;
            this.viewDeck = viewDeck;
        }

        /// <summary>Whether the boon-and-relics drawer is open.</summary>
        public bool DrawerOpen { get; set; }

        /// <summary>True while a bout is being fought.</summary>
        public bool AtStake { get; set; }

        /// <summary>The idols' types for the road; setting them drops the resolved idol art.</summary>
        public short[] IdolTypes
        {
            get
            {
                return idolTypes;
            }

            set
            {
                idolTypes = value;
                // The resolved art is dropped so it is looked up again for the new types.
                idolFiles = null;
            }
        }

        /// <summary>Where the open drawer drew its rect.</summary>
        public Rect DrawerArea { get; private set; }

        /// <summary>Where the gold count sits.</summary>
        public Rect GoldRect { get; private set; }

        /// <summary>Where the book's count sits.</summary>
        public Rect DeckRect { get; private set; }

        /// <summary>The square an idol sits at, a zero rect for a row out of range.</summary>
        public Rect IdolRect(int row)
        {
            if (row < 0 || row >= idolRects.Length)
            {
                return default(Rect);
            }

            return idolRects[row];
        }

        /// <summary>
        /// Where the relic with <c>id</c> sits this frame, or the shared extras slot when it has none, zero when neither is drawn.
        /// </summary>
        public Rect RelicSlot(string id)
        {
            if (id == null || !relicSlots.TryGetValue(id, out Rect rect))
            {
                // An unknown or null id falls back to the extras slot, which exists only while
                // some relics are hidden.
                return relicSlots.TryGetValue(smallSlotKey, out Rect wrap) ? wrap : default(Rect);
            }

            return rect;
        }

        /// <summary>The shared extras slot's key, the empty string.</summary>
        private const string smallSlotKey = "";

        /// <summary>The width the break button needs for its label.</summary>
        public float BreakButtonWidth => styles.ButtonStyle.CalcSize(new GUIContent(BreakLabel)).x + 20f;

        /// <summary>The way out: asks before abandoning the road.</summary>
        public void DrawBreakButton(Rect rect)
        {
            if (styles.Button(rect, BreakLabel))
            {
                App.Popups.ShowOkCancel(this, AbandonPopup, "Break the contract", "The road ends here, with the gold it has earned so far. Your patron will find another Caller.", "Break it", "Keep going");
            }
        }

        /// <summary>
        /// The bar along the bottom of the road's screen: the boon and relics in their slots, the gold, the
        /// book (which opens the deck), and the idols with their health; what the moments just landed
        /// glows and floats up over its piece, and the drawer opens above the bar when asked for.
        /// </summary>
        public void Draw(HudLayout layout, CampaignModel model, CampaignHub hub)
        {
            this.hub = hub;
            CampaignRoad road = model?.Road;
            if (road == null)
            {
                return;
            }

            if (number == null)
            {
                number = new GUIStyle(styles.Heading) { alignment = TextAnchor.MiddleLeft, wordWrap = false };
                floating = new GUIStyle(styles.Heading) { alignment = TextAnchor.MiddleCenter, wordWrap = false };
            }

            number.font = floating.font = styles.Heading.font;
            number.fontSize = floating.fontSize = styles.Heading.fontSize;
            float now = Time.realtimeSinceStartup;
            HudPulse pulse = hub?.Moments?.Hud;
            Rect bar = layout.Bar;
            PanelStyles.Fill(bar, new Color(0.06f, 0.045f, 0.03f, 0.94f));
            PanelStyles.Fill(new Rect(bar.x, bar.y, bar.width, 2f), new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, 0.6f));
            float pad = bar.height * 0.14f;
            float size = bar.height - pad * 2f;
            float x = bar.x + pad * 2f;

            // The boon and relics take up to a third of the bar from the left, under where the drawer opens.
            List<CampaignRelic> relics = Relics(road);
            RelicRow row = new RelicRow(new Rect(x, bar.y + pad, bar.width * 0.33f, size), relics.Count);
            DrawRelics(row, relics, road.boon, pulse, now);
            x += row.Count == 0 ? 0f : Mathf.Min(row.Count, row.Shown + 1) * (row.Size + row.Gap);
            Divider(bar, ref x, pad);

            int gold = pulse == null ? road.gold : pulse.ShownGold(road.gold, now);
            PanelStyles.Icon(new Rect(x, bar.y + pad, size, size), StopChrome.Coin);
            GoldRect = new Rect(x, bar.y + pad, size + number.CalcSize(new GUIContent("0000")).x, size);
            GUI.Label(new Rect(x + size * 1.15f, bar.y, GoldRect.width - size, bar.height), gold.ToString(System.Globalization.CultureInfo.InvariantCulture), number);
            x = GoldRect.xMax;
            Divider(bar, ref x, pad);

            int scrolls = road.deck == null ? 0 : road.deck.Length;
            scrolls = pulse == null ? scrolls : pulse.ShownDeck(scrolls);
            DeckRect = new Rect(x, bar.y + pad, size * HudLayout.BookIconAspect + number.CalcSize(new GUIContent("000")).x, size);
            PanelStyles.Icon(new Rect(x, bar.y + pad, size * HudLayout.BookIconAspect, size), StopChrome.ScrollIcon);
            GUI.Label(new Rect(x + size * HudLayout.BookIconAspect + pad, bar.y, DeckRect.width, bar.height), scrolls.ToString(System.Globalization.CultureInfo.InvariantCulture), number);
            if (DeckRect.Contains(Event.current.mousePosition))
            {
                App.Tooltip.setText("Your deck: " + scrolls + " scrolls. Click to look through it.");
            }

            if (GUI.Button(DeckRect, GUIContent.none, GUIStyle.none))
            {
                viewDeck?.Invoke();
            }

            x = DeckRect.xMax + pad;
            Divider(bar, ref x, pad);

            // The idols, each with its health; while a fight is at stake the numbers warn.
            int[] idols = road.idols ?? new int[0];
            for (int i = 0; i < idolRects.Length; i++)
            {
                idolRects[i] = i < idols.Length ? new Rect(x + i * (size * 0.8f + pad), bar.y + pad, size * 0.6f, size) : default(Rect);
                if (i >= idols.Length)
                {
                    continue;
                }

                GUI.DrawTextureWithTexCoords(idolRects[i], ResourceManager.LoadTexture(IdolPicture.For(IdolOf(i), idols[i])), IdolPicture.Crop);
                Color ink = number.normal.textColor;
                number.normal.textColor = AtStake ? PanelStyles.Warning : ink;
                GUI.Label(new Rect(idolRects[i].x + size * 0.15f, bar.y, size * 0.6f, bar.height), idols[i].ToString(System.Globalization.CultureInfo.InvariantCulture), number);
                number.normal.textColor = ink;
            }

            if (idols.Length > 0 && new Rect(x, bar.y, idols.Length * (size * 0.8f + pad), bar.height).Contains(Event.current.mousePosition))
            {
                App.Tooltip.setText(AtStake ? "Your idols carry their damage into this battle." : "Your idols' health carries from battle to battle.");
            }

            // What just landed floats up over its piece.
            if (pulse != null)
            {
                float glow = pulse.Glow(HudPulse.GoldTarget, now);
                int amount = pulse.Amount(HudPulse.GoldTarget);
                if (glow > 0f && amount != 0)
                {
                    Float(GoldRect, (amount > 0 ? "+" : "") + amount, amount > 0 ? PanelStyles.Gold : PanelStyles.Warning, glow);
                }

                glow = pulse.Glow(HudPulse.DeckTarget, now);
                if (glow > 0f && pulse.Amount(HudPulse.DeckTarget) > 0)
                {
                    Float(DeckRect, "+" + pulse.Amount(HudPulse.DeckTarget), PanelStyles.Bright, glow);
                }

                for (int i = 0; i < idols.Length && i < idolRects.Length; i++)
                {
                    glow = pulse.Glow(HudPulse.IdolTarget(i), now);
                    if (glow > 0f)
                    {
                        Float(idolRects[i], "+" + pulse.Amount(HudPulse.IdolTarget(i)), Mended, glow);
                    }
                }
            }

            DrawerArea = DrawerOpen && relics.Count > 0 ? DrawDrawer(layout, relics, road.boon) : default(Rect);
        }

        /// <summary>
        /// The boon and every relic in one framed panel above the bar, growing with the list up to most of
        /// the map's height and scrolling past that; long names and texts wrap under the icon's indent.
        /// </summary>
        private Rect DrawDrawer(HudLayout layout, List<CampaignRelic> relics, CampaignRelic boon)
        {
            float width = Mathf.Min(520f, layout.Map.width * 0.42f);
            float inset = Mathf.Max(20f, Screen.height * 0.03f);
            float iconSize = PanelStyles.LineHeight(styles.Small) * 2f;
            // The text column is what is left after both insets, 16 for the scroll bar, the icon
            // and a 10 gap.
            float textWidth = width - inset * 2f - 16f - iconSize - 10f;
            float content = 0f;
            foreach (CampaignRelic relic in relics)
            {
                // Each row is as tall as its name and wrapped text or the icon, whichever is
                // taller, plus 8; this must match the drawing loop below so the scroll content
                // fits.
                content += Mathf.Max(iconSize, PanelStyles.LineHeight(styles.Small) + styles.DimText.CalcHeight(new GUIContent(relic.text), textWidth)) + 8f;
            }

            float desired = content + inset * 2f + PanelStyles.LineHeight(styles.Heading);
            // Past 70% of the map's height the drawer stops growing and the list scrolls.
            float height = Mathf.Min(desired, layout.Map.height * 0.7f);
            // The drawer sits just above the bar, 6 pixels clear of it.
            Rect rect = new Rect(layout.Bar.x + 12f, layout.Bar.y - height - 6f, width, height);
            new ScrollsFrame(rect).AddNinePatch(ScrollsFrame.Border.DARK_CURVED, NinePatch.Patches.CENTER).Draw();
            float header = rect.y + inset;
            GUI.Label(new Rect(rect.x + inset, header, width - inset * 2f, PanelStyles.LineHeight(styles.Heading)), "Boon and relics", styles.Heading);
            header += PanelStyles.LineHeight(styles.Heading);
            Rect listRect = new Rect(rect.x + inset, header, width - inset * 2f, rect.yMax - inset - header);
            drawerScroll = GUI.BeginScrollView(listRect, drawerScroll, new Rect(0, 0, textWidth + iconSize + 10f, content));
            float row = 0f;
            foreach (CampaignRelic relic in relics)
            {
                if (Event.current.type == EventType.Repaint)
                {
                    // Icons are only painted on repaint; the labels still take part in every
                    // event.
                    RelicIcon.Draw(new Rect(0f, row, iconSize, iconSize), relic, relic == boon, false);
                }

                float textX = iconSize + 10f;
                float rowTop = row;
                GUI.Label(new Rect(textX, row, textWidth, PanelStyles.LineHeight(styles.Small)), relic.name + (relic == boon ? "  · your patron's boon" : relic.major ? "" : "  · minor"), styles.Small);
                row += PanelStyles.LineHeight(styles.Small);
                row += styles.Paragraph(new Rect(textX, row, textWidth, 0f), relic.text, styles.DimText);
                // The same row height as measured above, so drawn rows and the scroll content
                // agree.
                row = Mathf.Max(row, rowTop + iconSize) + 8f;
            }

            GUI.EndScrollView();
            return rect;
        }

        /// <summary>
        /// Each relic in its slot of the row, the boon first; relics past the slots share one more slot,
        /// labelled with how many. A relic the pulse ticker marks glows gold behind its icon, and any slot
        /// opens or shuts the drawer.
        /// </summary>
        private void DrawRelics(RelicRow row, List<CampaignRelic> relics, CampaignRelic boon, HudPulse pulse, float now)
        {
            Vector2 mouse = Event.current.mousePosition;
            // Slots are rebuilt each frame, so a relic no longer shown does not keep a stale rect.
            relicSlots.Clear();
            if (row.Hidden > 0)
            {
                // The extras slot is the one after the last shown, the same one the "+N" button
                // takes below.
                relicSlots[smallSlotKey] = row.Slot(row.Shown);
            }

            for (int i = 0; i < row.Shown; i++)
            {
                Rect rect = row.Slot(i);
                // A relic without an id gets no slot of its own, and RelicSlot sends it to the
                // extras slot.
                if (relics[i] != null && relics[i].id != null)
                {
                    relicSlots[relics[i].id] = rect;
                }

                float floatGlow = pulse != null ? pulse.Glow(HudPulse.RelicTarget(relics[i]?.id), now) : 0f;
                if (floatGlow > 0f)
                {
                    float breathe = 0.6f + 0.4f * Mathf.Sin(now * 9f);
                    PanelStyles.Fill(Grow(rect, rect.width * 0.12f * floatGlow), new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, floatGlow * breathe));
                }

                // Hover only counts while the GUI is enabled, so a disabled bar shows no highlight
                // or tooltip.
                bool click = GUI.enabled && rect.Contains(mouse);
                if (Event.current.type == EventType.Repaint)
                {
                    RelicIcon.Draw(rect, relics[i], relics[i] == boon, click);
                }

                if (click)
                {
                    App.Tooltip.setText(RelicIcon.Tooltip(relics[i], relics[i] == boon));
                }

                // An invisible button over the slot lets any icon toggle the drawer.
                if (GUI.Button(rect, GUIContent.none, GUIStyle.none))
                {
                    DrawerOpen = !DrawerOpen;
                }
            }

            if (row.Hidden > 0)
            {
                if (styles.Button(row.Slot(row.Shown), "+" + row.Hidden))
                {
                    DrawerOpen = !DrawerOpen;
                }
            }
        }

        /// <summary>The art file of the idol in <c>row</c>'s slot this road, null when the slot is empty.</summary>
        private string IdolOf(int row)
        {
            if (idolTypes == null)
            {
                return null;
            }

            // Types are resolved only once the manager has loaded some; until then every slot
            // reads empty and the lookup is tried again.
            if (idolFiles == null && IdolTypeManager.getInstance().size() > 0)
            {
                // Resolved on first use, once the idol types have been loaded.
                idolFiles = new string[idolTypes.Length];
                for (int i = 0; i < idolTypes.Length; i++)
                {
                    idolFiles[i] = IdolTypeManager.getInstance().get(idolTypes[i])?.filename;
                }
            }

            // A row past the road's idols has no art.
            if (idolFiles == null || row >= idolFiles.Length)
            {
                return null;
            }

            return idolFiles[row];
        }

        /// <summary>The boon, then every other relic, in the order the drawer and the slots both show them.</summary>
        private static List<CampaignRelic> Relics(CampaignRoad road)
        {
            List<CampaignRelic> relics = new List<CampaignRelic>();
            if (road.boon != null)
            {
                relics.Add(road.boon);
            }

            if (road.relics != null)
            {
                relics.AddRange(road.relics);
            }

            return relics;
        }

        /// <summary>The outlined, rising number over the piece it belongs to, fading out.</summary>
        private void Float(Rect anchor, string text, Color color, float glow)
        {
            float height = PanelStyles.LineHeight(floating);
            // At glow 1 the number sits just above the anchor; as glow falls to 0 it rises a
            // further one and a half line heights.
            Rect rect = new Rect(anchor.center.x - 60f, anchor.y - height - (1f - glow) * height * 1.5f, 120f, height);
            Color ink = floating.normal.textColor;
            // A dark copy offset by 1.5 pixels gives the outline, and the style's colour is
            // restored after, since the style is shared.
            floating.normal.textColor = new Color(0f, 0f, 0f, glow * 0.8f);
            GUI.Label(new Rect(rect.x + 1.5f, rect.y + 1.5f, rect.width, rect.height), text, floating);
            floating.normal.textColor = new Color(color.r, color.g, color.b, glow);
            GUI.Label(rect, text, floating);
            floating.normal.textColor = ink;
        }

        /// <summary>The rect grown <c>by</c> all round.</summary>
        private static Rect Grow(Rect r, float by)
        {
            return new Rect(r.x - by, r.y - by, r.width + by * 2f, r.height + by * 2f);
        }

        /// <summary>A thin vertical rule on the bar at <c>x</c>, moving <c>x</c> on past it.</summary>
        private static void Divider(Rect bar, ref float x, float pad)
        {
            PanelStyles.Fill(new Rect(x, bar.y + pad, 1f, bar.height - pad * 2f), new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, 0.3f));
            // The rule takes one pad's width of gap on each side.
            x += pad * 2f;
        }

        /// <summary>Carries out an abandon confirmed in the popup.</summary>
        public void PopupOk(string popupType)
        {
            if (popupType == AbandonPopup)
            {
                // Only the abandon popup acts here; hub may be unset, in which case nothing
                // happens.
                hub?.Abandon();
            }
        }

        public void PopupCancel(string popupType)
        {
        }
    }

    /// <summary>The deck builder round trip that chooses which of a road's scrolls to keep.</summary>
    public sealed class RoadKeepBuilder
    {
        private readonly CampaignHub hub;
        private IDeckBuilderTable deckBuilder;
        private GUIStyle status;
        private readonly GlowButton keepButton = new GlowButton();

        public RoadKeepBuilder(CampaignHub hub, RoadKeepTable table)
        {
            this.hub = hub ?? throw new ArgumentNullException("hub");
            Table = table ?? throw new ArgumentNullException("table");
        }

        public RoadKeepTable Table { get; }

        /// <summary>How many the road lets through, for the status line and the table's limits.</summary>
        public int Limit => Table.Limit;

        /// <summary>Begins the round trip on <c>table</c>: the road's keepable scrolls are its collection to choose from.</summary>
        public void Begin(IDeckBuilderTable table)
        {
            deckBuilder = table ?? throw new ArgumentNullException("table");

            // The builder's collection holds only the road's keepable scrolls.
            table.ShowCollection(Table.Scrolls.ToList());
        }

        /// <summary>
        /// The top bar while the builder is open on the road: the way back to the road over the first two
        /// slots, then Clear Table and the Keep button, disabled while too many scrolls are on the table.
        /// </summary>
        public void DrawTopbar(Func<Rect> next)
        {
            if (next == null)
            {
                throw new ArgumentNullException("next");
            }

            Rect first = next();
            Rect second = next();
            // The back button spans the first two slots, so both are taken even while no builder
            // is open.
            CampaignHooks.DrawBackToRoad(new Rect(first.x, first.y, second.xMax - first.x, first.height));
            if (deckBuilder == null)
            {
                return;
            }

            if (LobbyMenu.drawButton(next(), "Clear Table"))
            {
                deckBuilder.ClearTable();
            }

            int count = Table.Count(deckBuilder.TableScrolls);
            bool enabled = GUI.enabled;
            // The Keep button is disabled while over the limit, and the earlier enabled state is
            // restored after.
            GUI.enabled = enabled && count <= Limit;
            if (keepButton.Draw(next(), count == 0 ? "Keep None" : "Keep " + count))
            {
                Keep();
            }

            GUI.enabled = enabled;
        }

        /// <summary>
        /// The count of what the road keeps in <c>area</c>, shrunk until it fits on one line, in the warning
        /// colour while too many are on the table.
        /// </summary>
        public void DrawStatus(Rect area)
        {
            if (deckBuilder == null || area.width <= 0f)
            {
                return;
            }

            if (status == null)
            {
                status = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleLeft, wordWrap = false, clipping = TextClipping.Clip };
            }

            GUIContent text = new GUIContent(Table.Status(deckBuilder.TableScrolls));
            // Starts at a fortieth of the screen's height and shrinks a point at a time, never
            // below 10, until the line fits.
            status.fontSize = Screen.height / 40;
            while (status.fontSize > 10 && status.CalcSize(text).x > area.width)
            {
                status.fontSize--;
            }

            status.normal.textColor = Table.TooMany(deckBuilder.TableScrolls) ? PanelStyles.Warning : Color.white;
            GUI.Label(area, text, status);
        }

        /// <summary>The keep: the road is closed with the chosen scrolls, and the campaign scene loaded again.</summary>
        private void Keep()
        {
            if (Table.TooMany(deckBuilder.TableScrolls))
            {
                // The status line already says how many to take back.
                return;
            }

            hub.CloseRoad(Table.Kept(deckBuilder.TableScrolls));
            // The campaign scene is reloaded only after the road is closed with the kept scrolls.
            App.LobbyMenu.loadSceneWithFade("_CallersRoad");
        }
    }

    /// <summary>
    /// The decisions of keeping some cards from a road: which scrolls are offered, how many may be kept, and
    /// which card types the table holds. Knows nothing of a screen, so the decisions are testable.
    /// </summary>
    public sealed class RoadKeepTable
    {
        private readonly Dictionary<long, int> typeOfCard = new Dictionary<long, int>();

        public RoadKeepTable(int[] keepable, int limit, Func<int, CardType> typeOf)
        {
            if (typeOf == null)
            {
                throw new ArgumentNullException("typeOf");
            }

            // A negative limit is treated as zero, so then any scroll on the table is too many.
            Limit = Math.Max(0, limit);
            List<Card> scrolls = new List<Card>();
            foreach (int type in keepable ?? new int[0])
            {
                CardType card = typeOf(type);
                if (card != null)
                {
                    // Ids count up from 1 in offer order, so each copy has its own id to map back
                    // to its type.
                    Card scroll = new Card(scrolls.Count + 1, card);
                    scrolls.Add(scroll);
                    // The id-to-type map is how Kept tells the road's scrolls from any other card
                    // on the table.
                    typeOfCard[scroll.getId()] = type;
                }
            }

            Scrolls = scrolls;
        }

        /// <summary>The road's keepable scrolls whose card types are known.</summary>
        public IList<Card> Scrolls { get; }

        /// <summary>How many may be kept.</summary>
        public int Limit { get; }

        /// <summary>The card types of the road's scrolls on <c>table</c>, in the order they were put there.</summary>
        public int[] Kept(IEnumerable<Card> table)
        {
            // Cards not from this road map to 0 and are dropped; two copies of a type both count.
            return (table ?? Enumerable.Empty<Card>()).Select(c => typeOfCard.TryGetValue(c.getId(), out int type) ? type : 0).Where(t => t != 0).ToArray();
        }

        /// <summary>How many of the road's scrolls are on <c>table</c>.</summary>
        public int Count(IEnumerable<Card> table)
        {
            return Kept(table).Length;
        }

        /// <summary>True while too many scrolls are on the table for any of them to be kept.</summary>
        public bool TooMany(IEnumerable<Card> table)
        {
            return Count(table) > Limit;
        }

        /// <summary>The line saying what keeping is doing and what the counts are.</summary>
        public string Status(IEnumerable<Card> table)
        {
            int count = Count(table);
            // Too many comes first, so with a limit of 0 any scroll gives the return message.
            if (count > Limit)
            {
                return "Keep at most " + Limit + ": return " + (count - Limit) + " to the book";
            }

            if (count == 0)
            {
                return "Drag up to " + Limit + " scrolls onto the table to keep them for your next campaign";
            }

            return count + " of " + Limit + " kept for your next campaign";
        }
    }

    /// <summary>
    /// One moment the road plays: what happened, its screen picture and how much weight it carries, told
    /// apart by <see cref="Kind"/>.
    /// </summary>
    public sealed class RoadMoment
    {
        public const string Victory = "victory";
        public const string Relic = "relic";
        public const string Bound = "bound";
        public const string Transformed = "transformed";
        public const string Goal = "goal";
        public const string Gold = "gold";
        public const string Mended = "mended";
        public const string Fulfilled = "fulfilled";
        public const string Lost = "lost";
        public const string Broken = "broken";

        public RoadMoment(string kind, MomentWeight weight, string picture)
        {
            Kind = kind;
            Weight = weight;
            Picture = picture;
        }

        public string Kind { get; }
        public MomentWeight Weight { get; }

        /// <summary>The picture a full screen would show this moment with.</summary>
        public string Picture { get; }
        public string Title { get; set; }
        public int Card { get; set; }
        public int Copies { get; set; }
        public int From { get; set; }
        public CampaignRelic FoundRelic { get; set; }
        public int GoldGained { get; set; }
        public int[] Mends { get; set; }
        public CampaignGoal Done { get; set; }
        public CampaignEnd End { get; set; }

        /// <summary>True while the moment is shown in the bout's window rather than on the moment stage.</summary>
        public bool InWindow { get; set; }

        /// <summary>True when the moment is shown on the central stage: every kind except gold and mended, and not while in the window.</summary>
        public bool OnStage => !InWindow && Kind != Gold && Kind != Mended;

        /// <summary>True while the moment is a road's ending rather than a beat along the way.</summary>
        public bool Ending => Kind == Fulfilled || Kind == Lost || Kind == Broken;

        /// <summary>The total of all mended amounts.</summary>
        public int HealthMended
        {
            get
            {
                int total = 0;
                // Null mends total 0.
                for (int i = 0; Mends != null && i < Mends.Length; i++)
                {
                    total += Mends[i];
                }

                return total;
            }
        }
    }
}
