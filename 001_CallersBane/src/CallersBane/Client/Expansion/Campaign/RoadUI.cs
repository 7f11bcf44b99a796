using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CallersBane.Client.Expansion.Tournament;

namespace CallersBane.Client.Expansion.Campaign {

    // The bind screen after a victory on the road: the spoils, then the contracts on offer,
    // each to bind, or none taken.
    internal sealed class PickScreen {
        const string VictoryTitle = "BattleMode/GUI/title_victory";
        // The gold coin on the reward line.
        const string Coin = "Shared/gold_icon";
        // The deal: a card every DealGap seconds, each rising into place over DealSeconds.
        const float DealGap = 0.22f, DealSeconds = 0.45f;
        // The victory beat plays ahead of the cards, paced on real time: the title flies in
        // over 0.3s, the gold counts up from 0.35s, the relic pops in at 0.55s, and the
        // whole beat plays out in 0.9s before the cards are dealt.
        const float TitleSeconds = 0.3f;
        const float TallyStart = 0.35f, TallySeconds = 1f;
        const float RelicAt = 0.55f, RelicSeconds = 0.35f;
        const float SpoilsSeconds = 0.9f;
        readonly PanelStyles styles;
        readonly ScrollShowcase scrolls = new ScrollShowcase(20);
        readonly MomentEffects effects = new MomentEffects();
        string dealing;         // the offer the dealing counted from; restart it when another comes
        float dealtAt = -1f;    // realtime when the deal began; -1 while held
        int dealt;              // cards whose scroll has appeared, to cue each paper once
        int cued;               // how far along the victory beat's sounds - fanfare, coins, relic chime

        // While something else covers the screen the deal holds back, so the victory and
        // the cards are still to come when it clears.
        public bool Covered { get; set; }

        public PickScreen(PanelStyles styles) { this.styles = styles; }

        public void Release() {
            scrolls.Release();
            effects.StopCounting(false);
            counting = false;
        }

        public void Draw(Rect area, CampaignModel model, CampaignHub hub) {
            Refresh();
            var road = model.Road;
            var spoils = road.reward;
            var offer = road.offer ?? new int[0];

            var screen = (float)Screen.height;
            var spoilsTime = spoils != null ? SpoilsSeconds : 0f;
            // Opened may reset the beat's counters when the road, stop or offer changes, so it
            // runs before anything reads dealt or cued; it returns -1 until the first unCovered
            // repaint.
            var since = Opened(road, offer);
            // The beat's full length: spoils, then the last card's start plus its rise. With three
            // cards and spoils it is 0.9 + 2 * 0.22 + 0.45 = 1.79s.
            var dealTime = spoilsTime + (offer.Length > 0 ? (offer.Length - 1) * DealGap + DealSeconds : 0f);

            // A click while the beat plays skips to its end.
            if (since >= 0f && since < dealTime && Event.current.type == EventType.MouseDown
                && area.Contains(Event.current.mousePosition)) {
                // Moving the start back by the time remaining puts every later stage (gold count,
                // relic, each card) at its end together, since all of them are timed from dealtAt.
                dealtAt -= dealTime - since;
                since = dealTime;
                Event.current.Use();
            }

            float y = area.y;
            if (spoils != null)
                y = DrawSpoils(area, spoils, hub?.Moments?.Spoils, since);
            y += styles.SectionHeading(new Rect(area.x, y + screen * 0.006f, area.width, 0),
                "Bind a contract") + screen * 0.006f;
            // The footer holds the take-none button; its height is kept clear below the cards.
            var foot = StopChrome.Leave(area);
            float footH = foot.height;
            // The binding badge - copies already held, the card's own count - sits under
            // the section title, clear of the cards, and the row's top eases down to make room.
            if (road.offerCopies != null && road.offerCopies.Any(c => c > 1))
                y += StopChrome.BadgeHeight(styles) + 3f;
            // Card timing counts from the end of the spoils, so the first card waits 0.9s when
            // there is a reward and starts at once when there is none.
            var deal = since < 0f ? -1f : since - spoilsTime;

            if (offer.Length > 0) {
                float gap = Screen.width * 0.02f;
                // The bind buttons sit above the footer; the cards take the band above them,
                // as wide as the space allows, the height following the card art's own 3:5.
                float buttonY = foot.y - screen * 0.012f - footH;
                // The card band runs from the top of the row down to the bind buttons, with a
                // small margin above them.
                float band = buttonY - y - screen * 0.012f;
                // The card is as wide as the band's height allows at 0.593 width per height, or as
                // wide as an equal share of the row, whichever is smaller.
                float cardW = Mathf.Min(band * 0.593f,
                    (area.width - gap * (offer.Length - 1)) / offer.Length);
                // The height is worked back from the width so the card keeps its proportions when
                // the row's width is the limit. A 200-wide card comes out about 337 high.
                band = cardW / 0.593f;
                float totalW = cardW * offer.Length + gap * (offer.Length - 1);
                float cardX = area.x + (area.width - totalW) / 2f;
                var cards = new Rect[offer.Length];
                for (int i = 0; i < offer.Length; i++) {
                    // Each card rises into place as the deal reaches it.
                    var e = DealtIn(deal, i);
                    var r = new Rect(cardX + i * (cardW + gap),
                        y + (1f - MomentTimeline.EaseOutCubic(e)) * screen * 0.12f, cardW, band);
                    cards[i] = r;
                    // A face is drawn only for an id with no known card type, and only once that
                    // card has started to rise.
                    if (CardFace.Type(offer[i]) == null && e > 0f)
                        CardFace.Draw(r, offer[i], styles);
                    var copies = road.offerCopies != null && i < road.offerCopies.Length
                        ? road.offerCopies[i] : 1;
                    // The copies badge and the Bind button wait until the card is halfway risen,
                    // so nothing can be bound while it is still off to one side.
                    if (e >= 0.5f)
                        StopChrome.Copies(styles, r, copies);
                    if (e >= 0.5f
                        && styles.PrimaryButton(new Rect(r.x, buttonY, cardW, footH), "Bind"))
                        hub.Pick(offer[i]);
                }
                // Scroll placement, fades and deal sounds run on Repaint only, so they happen once
                // per frame and not again for each input event.
                if (Event.current.type == EventType.Repaint) {
                    scrolls.Show(offer, cards, !Covered);
                    for (int i = 0; i < offer.Length; i++)
                        scrolls.Fade(i, DealtIn(deal, i));
                    // One sound per card, the moment its scroll appears.
                    while (deal >= 0f && dealt < offer.Length
                        && deal >= dealt * DealGap) {
                        scrolls.Appear(dealt);
                        // The sound's second argument grows by 0.08 per card, so a run of cards
                        // dealt together does not play as one sound.
                        App.AudioScript?.PlaySFX("Sounds/scroll_purchase_01", SpoilsSeconds + dealt * 0.08f);
                        dealt++;
                    }
                }
            }
            // Taking none is always on offer.
            if (styles.Button(foot, "Take none"))
                hub.Pick(0);
        }

        float DrawSpoils(Rect area, CampaignReward reward, RoadMoment spoils, float since) {
            var screen = (float)Screen.height;
            var t = Mathf.Max(0f, since);
            var beating = since >= 0f;
            // The larger of the moment's figure and the reward's is shown, so a missing moment
            // still shows the reward. The same holds for health.
            var gold = Mathf.Max(spoils?.GoldGained ?? 0, reward.gold);
            var mended = Mathf.Max(spoils?.HealthMended ?? 0, reward.mended);
            var relic = spoils?.FoundRelic ?? reward.relic;
            // Sound cues run on Repaint only, so input events in the same frame do not advance
            // them.
            if (beating && Event.current.type == EventType.Repaint)
                Cue(t, gold, relic, spoils?.Weight == MomentWeight.Epic);
            float y = area.y;

            var titleT = beating ? MomentTimeline.Clamp01(t / TitleSeconds) : 0f;
            var art = ResourceManager.LoadTexture(VictoryTitle);
            var titleH = screen * 0.075f;
            if (art != null) {
                var w = titleH * art.width / art.height;
                // The title starts at 1.5 times its size and eases down to 1 over TitleSeconds.
                var pop = 1f + 0.5f * (1f - MomentTimeline.EaseOutCubic(titleT));
                var rect = new Rect(area.center.x - w * pop / 2f, y + titleH / 2f - titleH * pop / 2f,
                    w * pop, titleH * pop);
                Tinted(titleT, () => GUI.DrawTexture(rect, art, ScaleMode.ScaleToFit));
            } else
                Tinted(titleT, () => GUI.Label(new Rect(area.x, y, area.width, titleH), "Victory", centred));
            y += titleH;
            if (!string.IsNullOrEmpty(reward.title)) {
                float line = PanelStyles.LineHeight(centred);
                Tinted(titleT, () => GUI.Label(new Rect(area.x, y, area.width, line), reward.title, centred));
                y += line;
            }
            y += screen * 0.012f;

            // "+X gold  +Y health" from 0.35s, the gold counting up.
            float lineHeight = PanelStyles.LineHeight(gains), iconSize = lineHeight * 0.9f;
            // k goes from 0 to 1 over TallySeconds, starting at TallyStart. Halfway through the
            // count, 100 gold shows as about 88 because of the ease-out.
            float k = MomentTimeline.EaseOutCubic(MomentTimeline.Clamp01((t - TallyStart) / TallySeconds));
            var phrase = (gold > 0 ? "+" + Mathf.RoundToInt(gold * k) + " gold" : "")
                + (gold > 0 && mended > 0 ? "    " : "")
                + (mended > 0 ? "+" + mended + " health" : "");
            // The same words with the full figures, so the layout doesn't shift as the gold counts up.
            var target = (gold > 0 ? "+" + gold + " gold" : "")
                + (gold > 0 && mended > 0 ? "    " : "")
                + (mended > 0 ? "+" + mended + " health" : "");
            // The gains line fades in over 0.2s starting 0.15s before the count, so it is fully
            // shown at 0.35s when counting begins.
            var gainsT = beating ? MomentTimeline.Clamp01((t - TallyStart + 0.15f) / 0.2f) : 0f;
            // Measured in full - the phrase counts up in place, so its width is its own.
            var phraseW = (gold > 0 ? iconSize + 8f : 0f) + gains.CalcSize(new GUIContent(target)).x;
            // With a relic, the gains take the left 32% of the width and the relic takes the rest.
            var gainsArea = relic != null ? area.width * 0.32f : area.width;
            // The footer stands to the height of whichever column is taller, and the cards
            // below it begin under that.
            var footerH = target.Length > 0 ? lineHeight : 0f;
            if (relic != null)
                footerH = Mathf.Max(footerH, DrawRelic(new Rect(area.x + gainsArea, y, area.width - gainsArea, 0f), relic, beating ? t : -1f));
            if (target.Length > 0) {
                float x = area.x + (gainsArea - phraseW) / 2f;
                // The footer is one line high; the coin sits a little smaller, centred on it.
                float rowY = y + (footerH - lineHeight) / 2f;
                if (gold > 0) {
                    var icon = new Rect(x, rowY + (lineHeight - iconSize) / 2f, iconSize, iconSize);
                    Tinted(gainsT, () => GUI.DrawTexture(icon, ResourceManager.LoadTexture(Coin), ScaleMode.ScaleToFit));
                    x += iconSize + 8f;
                }
                var label = new Rect(x, rowY, phraseW, lineHeight);
                Tinted(gainsT, () => GUI.Label(label, phrase, gains));
            }
            return y + footerH + screen * 0.006f;
        }

        // The relic's picture in its frame beside its name and words, popping in at 0.55s -
        // returns the height the slot and the words take, which the footer is measured to.
        float DrawRelic(Rect area, CampaignRelic relic, float t) {
            var screen = (float)Screen.height;
            float slot = PanelStyles.LineHeight(styles.Text) * 2.6f;
            var textX = area.x + slot + 12f;
            var textW = area.width - slot - 12f;
            var name = (relic.major ? "Relic found: " : "Minor relic found: ") + relic.name;
            var nameH = styles.Heading.CalcHeight(new GUIContent(name), textW);
            var textH = string.IsNullOrEmpty(relic.text) ? 0f : styles.Text.CalcHeight(new GUIContent(relic.text), textW);
            var h = Mathf.Max(slot, nameH + textH);
            var popped = t < 0f ? 0f : MomentTimeline.Clamp01((t - RelicAt) / RelicSeconds);
            // Before the pop begins, the height is still returned so the footer's size stays
            // fixed.
            if (popped <= 0f) return h;
            var scale = MomentTimeline.EaseOutBack(popped);
            var rect = new Rect(area.x + slot / 2f - slot * scale / 2f,
                area.y + h / 2f - slot * scale / 2f, slot * scale, slot * scale);
            // Fully opaque halfway through the pop.
            var risen = MomentTimeline.Clamp01(popped * 2f);
            if (Event.current.type == EventType.Repaint)
                Tinted(risen, () => {
                    RelicIcon.Draw(rect, relic, false, popped < 1f);
                });
            var wordsX = textX;
            var wordsTop = area.y + (h - nameH - textH) / 2f;
            Tinted(risen, () => {
                GUI.Label(new Rect(wordsX, wordsTop, textW, nameH), name, styles.Heading);
                if (textH > 0f)
                    GUI.Label(new Rect(wordsX, wordsTop + nameH, textW, textH), relic.text, styles.Text);
            });
            // The tooltip shows whenever the pointer is over the slot, even on non-Repaint events.
            if (GUI.enabled && rect.Contains(Event.current.mousePosition))
                App.Tooltip.setText(RelicIcon.Tooltip(relic, false));
            return h + screen * 0.004f;
        }

        // The beat's sounds in their order, one cue each as its stage comes up: the fanfare
        // (with an impact on an epic victory), the coins counting, the chime when the relic
        // lands, and the count's end.
        void Cue(float t, int gold, CampaignRelic relic, bool epic) {
            // The cued counter advances through four stages. A skip may pass several thresholds at
            // once, and every stage still fires in order within one call.
            if (cued < 1) {
                MomentEffects.PlayFanfare(epic ? 2 : 1);
                if (epic) MomentEffects.Play("Sounds/hyperduck/impact_idol");
                cued = 1;
            }
            if (cued < 2 && t >= TallyStart) {
                // Counting starts only when the count is still running; if TallyStart +
                // TallySeconds has already passed, the closing branch below plays its own end
                // sound.
                counting = gold > 0 && t < TallyStart + TallySeconds;
                if (counting) effects.StartCounting();
                cued = 2;
            }
            if (cued < 3 && t >= RelicAt) {
                if (relic != null) MomentEffects.Play("Sounds/hyperduck/UI/ui_notification_important");
                cued = 3;
            }
            if (cued < 4 && t >= TallyStart + TallySeconds) {
                // A count that was skipped past still ends on its closing sound.
                if (counting) effects.StopCounting(true);
                else if (gold > 0) MomentEffects.Play("Sounds/hyperduck/UI/ui_coin_tally_end");
                counting = false;
                cued = 4;
            }
        }
        /// <summary>
        /// Whether the coin count's looping sound is running. Release, restart and the last cue
        /// clear it.
        /// </summary>
        bool counting;

        // Seconds since the deal began, held at -1 while covered. Another road, stop or
        // offer restarts the whole beat.
        float Opened(CampaignRoad road, int[] offer) {
            // The key covers road id, stop and the exact offer, so any change among them replays
            // the whole beat, sounds included.
            var key = road.id + ":" + road.at + ":" + string.Join(",", offer);
            if (key != dealing) {
                dealing = key;
                dealtAt = -1f;
                dealt = 0;
                cued = 0;
                counting = false;
                effects.StopCounting(false);
            }
            var now = Time.realtimeSinceStartup;
            // The clock starts only on an unCovered Repaint, so the beat does not run its course
            // behind another screen.
            if (dealtAt < 0f && !Covered && Event.current.type == EventType.Repaint)
                dealtAt = now;
            return dealtAt < 0f ? -1f : now - dealtAt;
        }

        static float DealtIn(float since, int index) {
            return since < 0f ? 0f : MomentTimeline.Clamp01((since - index * DealGap) / DealSeconds);
        }

        // Draws at the given alpha and puts the colour back, so nothing is left translucent.
        static void Tinted(float alpha, System.Action draw) {
            // Zero alpha skips drawing altogether, which also keeps a hidden Bind button from
            // taking clicks.
            if (alpha <= 0f) return;
            var keep = GUI.color;
            GUI.color = new Color(keep.r, keep.g, keep.b, keep.a * alpha);
            draw();
            GUI.color = keep;
        }

        // The victory name centred at the heading's size; the gains line left-aligned in gold.
        GUIStyle centred, gains;
        /// <summary>
        /// Styles are built on first use because GUIStyle construction needs the GUI to be active.
        /// </summary>
        void Refresh() {
            if (centred == null) {
                centred = new GUIStyle(styles.Heading) { alignment = TextAnchor.MiddleCenter, wordWrap = false };
                gains = new GUIStyle(styles.Heading) { alignment = TextAnchor.MiddleLeft, wordWrap = false };
            }
            // Fonts and sizes follow the styles each frame, in case they were rebuilt.
            centred.font = gains.font = styles.Heading.font;
            centred.fontSize = styles.Heading.fontSize;
            // The gains size follows the screen height, so at 1080 pixels it comes to 39.
            gains.fontSize = Mathf.RoundToInt(Screen.height * 0.036f);   // the footer's one line
            gains.normal.textColor = PanelStyles.Gold;
        }
    }

    // What has been read, kept in the client's preferences, one list per account.
    public sealed class PrefsSeenLines : ISeenLines {
        readonly Func<string> account;                  // the signed-in name the reads are kept against
        string loadedFor;
        HashSet<string> seen = new HashSet<string>();

        public PrefsSeenLines(Func<string> account) { this.account = account; }

        public bool Seen(string key) { return Lines().Contains(key); }
        public void Mark(string key) {
            if (Lines().Add(key)) {
                // Only one road's reads are kept. Adding a key for another road drops the rest
                // before the list is saved.
                ForgetOtherRoads(seen, key);
                // The list is stored as one newline-joined string, so keys must not contain a
                // newline.
                PlayerPrefs.SetString(Pref(), string.Join("\n", seen));
                PlayerPrefs.Save();
            }
        }

        // Reads are kept for one road at a time: keys of the form "road:<road>:..." name
        // their road, so marking one drops the reads any other road left behind.
        public static void ForgetOtherRoads(HashSet<string> lines, string key) {
            var road = RoadOf(key);
            // Keys with no road, such as those not starting with "road:", are always kept.
            if (road != null) lines.RemoveWhere(k => { var other = RoadOf(k); return other != null && other != road; });
        }
        static string RoadOf(string key) {
            // A key's road is everything before the second colon: "road:a:b" gives "road:a".
            // "road:a" with no second colon has no road.
            var colon = key.StartsWith("road:", StringComparison.Ordinal) ? key.IndexOf(':', "road:".Length) : -1;
            return colon < 0 ? null : key.Substring(0, colon);
        }

        HashSet<string> Lines() {
            var account = this.account() ?? "";
            // The stored list is reloaded whenever the signed-in account changes, so one account's
            // reads never show for another.
            if (account != loadedFor) {
                loadedFor = account;
                var raw = PlayerPrefs.GetString(Pref(), "");
                seen = new HashSet<string>(raw.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return seen;
        }
        /// <summary>
        /// A null account gives the bare prefix as its key.
        /// </summary>
        string Pref() { return "CallersRoad.seen." + this.account(); }   // one list per account, per machine
    }
}
