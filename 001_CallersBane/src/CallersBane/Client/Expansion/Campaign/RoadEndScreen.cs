using System;
using System.Linq;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// The ending picture of a road, kept by a hub through many redraws: it remembers which road's ending it is
    /// playing and when it started, counts the tally up once, and then shows it as it stands.
    /// </summary>
    internal sealed class RoadEndScreen
    {
        /// <summary>The ordinary confirmation blip played as the ending's lines appear.</summary>
        private const string Thud = "Sounds/hyperduck/UI/ui_end_turn_01";

        /// <summary>
        /// The three beats of the ending, in seconds after it starts: the battles line, then the
        /// goals, then the gold tally begins.
        /// </summary>
        private const float BattlesAt = 1f;
        private const float GoalsAt = 1.35f;
        private const float TallyAt = 1.7f;

        private readonly PanelStyles styles;

        private readonly MomentEffects effects = new MomentEffects();

        /// <summary>
        /// Which road's ending is staged; -1 matches no road, so the first draw always restarts the
        /// staging.
        /// </summary>
        private long staged = -1L;
        /// <summary>
        /// When the ending started playing, negative until a visible repaint starts it.
        /// </summary>
        private float since = -1f;
        /// <summary>
        /// The last draw's time; a gap of more than half a second between draws restarts the
        /// ending.
        /// </summary>
        private float drawn = -100f;
        /// <summary>
        /// How far the sounds have got, 0 to 4, so each blip and the counting start and stop only
        /// once.
        /// </summary>
        private int beats;

        public RoadEndScreen(PanelStyles styles)
        {
            this.styles = styles;
        }

        /// <summary>
        /// Whether something else is drawn over the area this screen owns this frame, so the ending does not
        /// start playing while it is hidden.
        /// </summary>
        public bool Covered { get; set; }

        /// <summary>Releases the counting sound.</summary>
        public void Release()
        {
            effects.Release();
        }

        /// <summary>
        /// The still that stands for a road's ending: a won road's picture is its patron's fulfilment, lost
        /// and broken roads have their own.
        /// </summary>
        public static string PictureOf(CampaignRoad road)
        {
            if (road.state == "WON")
            {
                return "fulfilled-" + road.patron;
            }

            return road.state == "LOST" ? "road-lost" : "road-broken";
        }

        /// <summary>
        /// The ending picture over <c>area</c>: the verdict, the patron's portrait, the ending's text and a
        /// tally of what the road took, which counts up once and then stands.
        /// </summary>
        public void Draw(Rect area, CampaignModel model, CampaignHub hub)
        {
            CampaignEnd end = model.Road.end;
            float elapsed = Stage(model.Road, end);
            float tally = TallySeconds(end);
            // When the after-actions appear: the tally has settled, and a beat after it.
            float after = TallyAt + tally + 0.3f;
            // Proportions follow the whole screen's height, not the area's.
            float height = Screen.height;

            Color tint = GUI.color;
            // The patron's own account of the ending first, then the name the road made of it.
            string title = !string.IsNullOrEmpty(end?.title) ? end.title : model.Road.state == "WON" ? "The contract is fulfilled" : "The contract is broken";
            // The heading fades in over its first 0.35 seconds and shrinks from 1.3 times its size
            // to 1 with an overshoot.
            float head = MomentTimeline.Clamp01(elapsed / 0.35f);
            Matrix4x4 matrix = GUI.matrix;
            float punch = 1f + 0.3f * (1f - MomentTimeline.EaseOutBack(head));
            GUIUtility.ScaleAroundPivot(new Vector2(punch, punch), new Vector2(area.x + area.width * 0.25f, area.y + PanelStyles.LineHeight(styles.Heading) / 2f));
            GUI.color = new Color(tint.r, tint.g, tint.b, tint.a * head);
            float y = area.y + styles.SectionHeading(area, title, null);
            // The matrix is put back at once so the scale only applies to the heading.
            GUI.matrix = matrix;
            GUI.color = tint;
            CampaignPatron patron = model.Patron(model.Road.patron);
            if (patron != null && elapsed >= 0.2f)
            {
                CardFace.Portrait(new Rect(area.x + area.width * 0.62f, y + height * 0.01f, area.width * 0.38f, area.height * 0.6f), patron.name, CardFace.Type(patron.cardTypeId), model.Road.state != "WON");
            }

            if (end != null)
            {
                GUI.color = new Color(tint.r, tint.g, tint.b, tint.a * MomentTimeline.SmoothStep(MomentTimeline.Clamp01((elapsed - 0.4f) / 0.5f)));
                y += styles.Paragraph(new Rect(area.x, y, area.width * 0.58f, 0f), end.text, styles.Text) + height * 0.02f;
                GUI.color = tint;
                // The battles, then the goals, as the line that says where the road's pay came from.
                string goal = end.goals == 1 ? " goal" : " goals";
                // The goals part is left off until its beat, so the line grows in place rather
                // than moving.
                string from = end.wins + (end.wins == 1 ? " battle" : " battles") + " won" + (elapsed < GoalsAt ? "" : ", " + end.goals + goal + " done");
                GUI.Label(new Rect(area.x, y, area.width, PanelStyles.LineHeight(styles.Small)), elapsed < BattlesAt ? "" : from, styles.Small);
                y += PanelStyles.LineHeight(styles.Small) + height * 0.01f;
                if (elapsed >= TallyAt)
                {
                    // With 2000 gold the tally runs 0.6 seconds; at 1.7 + 0.3 = 2.0 seconds in,
                    // eased is about 0.96 and the label shows 1920.
                    float eased = MomentTimeline.EaseOutCubic(MomentTimeline.Clamp01((elapsed - TallyAt) / tally));
                    // Once the count lands the row stands 1.25 times its size and eases back to 1
                    // over the next 0.3 seconds.
                    float settle = 1f + 0.25f * (1f - MomentTimeline.Clamp01((elapsed - TallyAt - tally) / 0.3f)) * (eased >= 1f ? 1f : 0f);
                    float line = PanelStyles.LineHeight(styles.Big);
                    float icon = line * 0.8f;
                    Rect goldRow = new Rect(area.x, y, area.width * 0.58f, line);
                    // Only a won road's gold gets the pulsing backing, and only after the count
                    // has landed.
                    if (eased >= 1f && model.Road.state == "WON")
                    {
                        PanelStyles.Fill(new Rect(goldRow.x - 6f, goldRow.y, styles.Big.CalcSize(new GUIContent("+" + end.gold + " gold")).x + icon + 20f, line), new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, 0.18f * (0.6f + 0.4f * Mathf.Sin(Time.realtimeSinceStartup * 3f))));
                    }

                    GUIUtility.ScaleAroundPivot(new Vector2(settle, settle), new Vector2(goldRow.x, goldRow.center.y));
                    PanelStyles.Icon(new Rect(area.x, y + (line - icon) / 2f, icon, icon), "Shared/gold_icon");
                    GUI.Label(new Rect(area.x + icon + 8f, y, area.width, line), "+" + Mathf.RoundToInt(end.gold * eased) + " gold", new GUIStyle(styles.Big) { alignment = TextAnchor.MiddleLeft });
                    // Restoring the matrix undoes the settle scale before anything else is drawn.
                    GUI.matrix = matrix;
                }
            }

            // The after-actions appear once the tally has settled, and offer the road's keepable scrolls for
            // the next campaign where the ending has any. A screen with a choice in it waits for the choice.
            if (elapsed < after)
            {
                return;
            }

            float buttonHeight = PanelStyles.ButtonHeight;
            float width = Screen.width * 0.2f;
            float gap = Screen.width * 0.015f;
            // Both a list of scrolls and a positive allowance are needed; otherwise only the plain
            // exit is offered.
            if (end != null && end.keepable != null && end.keepable.Length > 0 && end.keepMax > 0)
            {
                y += PanelStyles.LineHeight(styles.Big) + height * 0.03f;
                int offered = end.keepable.Length;
                styles.Paragraph(new Rect(area.x, y, area.width * 0.58f, 0f), "The road bound " + offered + (offered == 1 ? " scroll" : " scrolls") + ". Keep up to " + end.keepMax + (" of them for your next campaign: whichever patron you take, they start in its deck, in the places of as many of its starting scrolls."), styles.Text);
                Rect pick = new Rect(area.x + area.width / 2f - width - gap / 2f, area.yMax - buttonHeight, width, buttonHeight);
                if (styles.PrimaryButton(pick, "Pick for next campaign"))
                {
                    hub.ChooseKeep();
                }

                if (styles.Button(new Rect(pick.xMax + gap, pick.y, width, buttonHeight), "Keep none"))
                {
                    // An empty list closes the road keeping nothing, as the plain exit does.
                    hub.CloseRoad(new int[0]);
                }

                return;
            }

            Rect exit = new Rect(area.x + (area.width - width) / 2f, area.yMax - buttonHeight, width, buttonHeight);
            if (styles.PrimaryButton(exit, "Start a new campaign"))
            {
                hub.CloseRoad(new int[0]);
            }
        }

        /// <summary>
        /// Elapsed on-screen time for <c>road</c>'s ending, restarting whenever a different road's ending is
        /// staged or when draws stop arriving for a while. A click before the tally has settled skips to the end.
        /// </summary>
        private float Stage(CampaignRoad road, CampaignEnd end)
        {
            float now = Time.realtimeSinceStartup;
            // A different road, or draws stopping for over half a second, resets the staging and
            // silences any count without its finishing sound.
            if (staged != road.id || now - drawn > 0.5f)
            {
                staged = road.id;
                since = -1f;
                beats = 0;
                effects.StopCounting(false);
            }

            drawn = now;
            // The start waits for a repaint while uncovered, so layout passes and a hidden screen
            // do not use up the opening.
            if (since < 0f && !Covered && Event.current.type == EventType.Repaint)
            {
                since = now;
            }

            if (since < 0f)
            {
                return 0f;
            }

            // A click during the ending jumps straight to when the after-actions appear, with the
            // last beat marked so the skipped blips do not all play.
            if (now - since < TallyAt + TallySeconds(end) + 0.3f && GUI.enabled && Event.current.type == EventType.MouseDown)
            {
                // The click is used so it does not also press a button appearing this same frame.
                Event.current.Use();
                since = now - (TallyAt + TallySeconds(end) + 0.3f);
                beats = 4;
                effects.StopCounting(true);
            }

            float elapsed = now - since;
            // Sounds are triggered only on repaint, so the several events of one frame cannot play
            // a beat twice.
            if (Event.current.type != EventType.Repaint)
            {
                return elapsed;
            }

            if (beats == 0 && elapsed >= BattlesAt)
            {
                beats = 1;
                MomentEffects.Play(Thud);
            }

            if (beats == 1 && elapsed >= GoalsAt)
            {
                // The second calm blip as the goals line lands, a little higher.
                beats = 2;
                App.AudioScript?.PlaySFX(Thud, 1.12f);
            }

            if (beats == 2 && elapsed >= TallyAt)
            {
                beats = 3;
                if (end?.gold > 0)
                {
                    // A road that paid nothing at all has nothing to count.
                    effects.StartCounting();
                }
            }

            // The count stops with its finishing sound when the tally's time is up, even where it
            // never started.
            if (beats == 3 && elapsed >= TallyAt + TallySeconds(end))
            {
                beats = 4;
                effects.StopCounting(true);
            }

            return elapsed;
        }

        /// <summary>The tally counts up over 0.6 to 2 seconds, longer the more the road paid.</summary>
        private static float TallySeconds(CampaignEnd end) => Mathf.Clamp((end?.gold ?? 0) / 4000f, 0.6f, 2f);
    }
}
