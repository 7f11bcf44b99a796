using System.Globalization;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// The stage the road's moments play on, over the map. Once the screen is ready it takes the
    /// hub's moments one at a time: one that is not for the stage lands in the HUD at once, one that
    /// is runs on its timeline, sounding and shaking on its cues, and lands when its act is over or
    /// a click skips past it. The two MomentLayers draw it: the dimmed field, rays and picture
    /// behind; the headline, prize and caption in front; the bound scroll between them.
    /// </summary>
    internal sealed class MomentStage
    {
        private readonly PanelStyles styles;
        private readonly Jolt jolt;
        private readonly MomentEffects effects = new MomentEffects();
        private readonly ScrollShowcase scroll = new ScrollShowcase(MomentLayer.ScrollDepth);
        private MomentTimeline timeline;
        private MomentFrame frame;
        // The local time up to which the timeline's cues have been played.
        private float cued;
        private GUIStyle headline;
        private GUIStyle caption;

        public MomentStage(PanelStyles styles, Jolt jolt)
        {
            this.styles = styles;
            this.jolt = jolt;
        }

        /// <summary>Whether a moment may go up now; the screen holds them back while the party walks.</summary>
        public bool Ready { get; set; }

        /// <summary>The bar whose gold, book and relic slots the prizes fly to.</summary>
        public RoadHud Hud { get; set; }

        /// <summary>Where a fulfilled goal flies to.</summary>
        public Rect JournalButton { get; set; }

        /// <summary>The land whose picture stands behind a moment that has none of its own.</summary>
        public string Land { get; set; }

        /// <summary>True while a moment is on the stage.</summary>
        public bool Playing { get { return timeline != null; } }

        private static MomentDirector Director { get { return CampaignHooks.Hub?.Moments; } }

        public void DrawBack()
        {
            if (Event.current.type == EventType.Repaint)
            {
                Step(Time.realtimeSinceStartup);
            }
            if (frame == null)
            {
                return;
            }
            RoadMoment moment = timeline.Moment;
            Rect screen = new Rect(0f, 0f, Screen.width, Screen.height);
            PanelStyles.Fill(screen, new Color(0f, 0f, 0f, 0.75f * frame.Dim));
            Rect picture = Centred(Screen.width * 0.5f, Screen.height * 0.45f, Screen.height * 0.9f * frame.PictureScale, Screen.height * 0.5f * frame.PictureScale);
            Color was = GUI.color;
            if (frame.Rays > 0f)
            {
                Matrix4x4 held = GUI.matrix;
                GUIUtility.RotateAroundPivot(frame.Spin, picture.center);
                GUI.color = new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, 0.5f * frame.Rays);
                GUI.DrawTexture(Centred(picture.center.x, picture.center.y, picture.width * 1.4f, picture.width * 1.4f), effects.Rays);
                GUI.matrix = held;
            }
            GUI.color = new Color(1f, 1f, 1f, frame.Picture);
            GUI.DrawTexture(picture, MomentPicture.For(moment.Picture, Land), ScaleMode.ScaleAndCrop);
            GUI.color = was;
            if (frame.Flash > 0f)
            {
                PanelStyles.Fill(screen, new Color(1f, 0.95f, 0.8f, 0.6f * frame.Flash));
            }
            if (moment.Card != 0)
            {
                // The scroll sits between the layers, flying to the book as the act ends.
                scroll.Show(new[] { moment.Card }, new[] { Fly(Prize(), Hud?.DeckRect ?? default(Rect), frame) }, frame.Prize > 0f);
                scroll.Fade(0, frame.Prize * (1f - frame.Out));
            }
        }

        public void DrawFront()
        {
            if (frame == null)
            {
                return;
            }
            Event e = Event.current;
            // A click anywhere skips to the hold, then towards the end; the map under it never hears it.
            if (e.type == EventType.MouseDown && e.button == 0)
            {
                timeline.Skip(Time.realtimeSinceStartup);
                e.Use();
                return;
            }
            if (e.type == EventType.MouseUp || e.type == EventType.MouseDrag || e.type == EventType.ScrollWheel)
            {
                e.Use();
                return;
            }
            if (headline == null)
            {
                headline = new GUIStyle(styles.Title) { alignment = TextAnchor.MiddleCenter };
                caption = new GUIStyle(styles.Heading) { alignment = TextAnchor.MiddleCenter, wordWrap = true };
            }
            headline.font = styles.Title.font;
            headline.fontSize = styles.Title.fontSize;
            caption.font = styles.Heading.font;
            caption.fontSize = styles.Heading.fontSize;
            RoadMoment moment = timeline.Moment;
            Color was = GUI.color;
            Rect prize = Prize();
            if (moment.Kind == RoadMoment.Transformed && moment.From != 0 && frame.Ghost > 0f)
            {
                // The scroll given up, swelling as it burns away.
                GUI.color = new Color(1f, 1f - 0.6f * frame.Burn, 1f - 0.8f * frame.Burn, frame.Ghost);
                CardFace.Portrait(Centred(prize.center.x, prize.center.y, prize.width * frame.GhostScale, prize.height * frame.GhostScale), CardFace.Type(moment.From));
            }
            if (frame.Ashes > 0f)
            {
                PanelStyles.Fill(Centred(prize.center.x, prize.yMax, prize.width, prize.height * 0.1f), new Color(0.9f, 0.45f, 0.1f, frame.Ashes));
            }
            if (moment.FoundRelic != null && frame.Prize > 0f)
            {
                GUI.color = new Color(1f, 1f, 1f, frame.Prize);
                Rect icon = Centred(prize.center.x, prize.center.y, prize.height * 0.5f * frame.PrizeScale, prize.height * 0.5f * frame.PrizeScale);
                RelicIcon.Draw(Fly(icon, Hud?.RelicSlot(moment.FoundRelic.id) ?? default(Rect), frame), moment.FoundRelic, false, true);
            }
            else if (moment.Kind == RoadMoment.Goal && frame.Prize > 0f)
            {
                GUI.color = new Color(1f, 1f, 1f, frame.Prize);
                Rect book = Centred(prize.center.x, prize.center.y, prize.height * 0.4f * frame.PrizeScale, prize.height * 0.4f * frame.PrizeScale);
                PanelStyles.Icon(Fly(book, JournalButton, frame), "Campaign/Sprites/journal");
            }
            GUI.color = new Color(1f, 1f, 1f, frame.Title);
            Rect title = new Rect(0f, Screen.height * 0.12f, Screen.width, PanelStyles.LineHeight(headline) * 1.5f);
            Matrix4x4 held = GUI.matrix;
            GUIUtility.ScaleAroundPivot(new Vector2(frame.TitleScale, frame.TitleScale), title.center);
            GUI.Label(title, Headline(moment), headline);
            GUI.matrix = held;
            GUI.color = new Color(1f, 1f, 1f, frame.Caption);
            GUI.Label(new Rect(Screen.width * 0.2f, Screen.height * 0.74f, Screen.width * 0.6f, PanelStyles.LineHeight(caption) * 2.5f), Caption(moment), caption);
            if (timeline.HasTally)
            {
                Rect gold = new Rect(0f, Screen.height * 0.82f, Screen.width, PanelStyles.LineHeight(caption) * 1.5f);
                GUI.Label(Fly(gold, Hud?.GoldRect ?? default(Rect), frame), "+" + Mathf.RoundToInt(moment.GoldGained * frame.Tally).ToString(CultureInfo.InvariantCulture) + " gold", caption);
            }
            GUI.color = was;
        }

        /// <summary>Gives back what the stage holds: the scroll's card, the rays and a running tally.</summary>
        public void Release()
        {
            scroll.Release();
            effects.Release();
        }

        // Once a frame: puts the next moment up, plays the cues that fell in since the last frame, and
        // lands the moment when its act is over.
        private void Step(float now)
        {
            MomentDirector director = Director;
            if (timeline == null)
            {
                RoadMoment next = Ready ? director?.Current : null;
                if (next == null)
                {
                    return;
                }
                if (!next.OnStage)
                {
                    // Gold, mends and what the window shows itself tally in the HUD straight away.
                    director.Dismiss(now);
                    return;
                }
                timeline = new MomentTimeline(next, now);
                cued = -1f;
            }
            float local = timeline.Local(now);
            foreach (string cue in timeline.Cues(cued, local))
            {
                Cue(cue, timeline.Moment, now);
            }
            cued = local;
            frame = timeline.At(now);
            if (timeline.Done(now))
            {
                effects.StopCounting(false);
                scroll.Release();
                timeline = null;
                frame = null;
                director?.Dismiss(now);
            }
        }

        private void Cue(string cue, RoadMoment moment, float now)
        {
            switch (cue)
            {
                case MomentTimeline.CueRumble:
                    jolt.Rumble(Jolt.MaxPixels * 0.5f, timeline.Slam, now);
                    MomentEffects.Play(MomentEffects.Impact);
                    break;
                case MomentTimeline.CueBurn:
                    MomentEffects.Play(MomentEffects.Upgrade);
                    break;
                case MomentTimeline.CueSlam:
                    jolt.Kick(moment.Weight == MomentWeight.Epic ? Jolt.MaxPixels : moment.Weight == MomentWeight.Big ? 3f : 1.5f, 0.35f, now);
                    MomentEffects.Play(SlamSound(moment));
                    if (moment.Card != 0)
                    {
                        scroll.Appear(0);
                    }
                    break;
                case MomentTimeline.CueTally:
                    effects.StartCounting();
                    break;
                case MomentTimeline.CueTallyEnd:
                    effects.StopCounting(true);
                    break;
                case MomentTimeline.CueLand:
                    MomentEffects.Play(MomentEffects.Notice);
                    break;
            }
        }

        private static string SlamSound(RoadMoment moment)
        {
            switch (moment.Kind)
            {
                case RoadMoment.Victory: return MomentEffects.Victory;
                case RoadMoment.Lost:
                case RoadMoment.Broken: return MomentEffects.Defeat;
                case RoadMoment.Fulfilled: return MomentEffects.Fanfare + "3";
                case RoadMoment.Goal: return MomentEffects.Fanfare + "1";
                case RoadMoment.Relic: return MomentEffects.Found;
                case RoadMoment.Bound:
                case RoadMoment.Transformed: return MomentEffects.ScrollAppears;
                default: return MomentEffects.Notice;
            }
        }

        private static string Headline(RoadMoment moment)
        {
            switch (moment.Kind)
            {
                case RoadMoment.Victory: return "Victory";
                case RoadMoment.Relic: return moment.FoundRelic.major ? "A great relic" : "A relic";
                case RoadMoment.Bound: return "Bound to you";
                case RoadMoment.Transformed: return "Grown stronger";
                case RoadMoment.Goal: return "Goal reached";
                case RoadMoment.Fulfilled: return "The contract is fulfilled";
                case RoadMoment.Lost: return "The road ends";
                case RoadMoment.Broken: return "The contract is broken";
                default: return moment.Title ?? "";
            }
        }

        private static string Caption(RoadMoment moment)
        {
            switch (moment.Kind)
            {
                case RoadMoment.Relic: return moment.FoundRelic.name + ": " + moment.FoundRelic.text;
                case RoadMoment.Bound: return (moment.Copies > 1 ? moment.Copies + " " : "") + CardFace.Name(moment.Card) + (moment.Copies > 1 ? " join" : " joins") + " the deck";
                case RoadMoment.Transformed: return CardFace.Name(moment.From) + " becomes " + CardFace.Name(moment.Card);
                case RoadMoment.Victory: return (moment.Title ?? "") + (moment.FoundRelic == null ? "" : " · " + moment.FoundRelic.name);
                default: return moment.Title ?? "";
            }
        }

        // Where the prize stands at the middle of the screen, card-shaped.
        private static Rect Prize()
        {
            return Centred(Screen.width * 0.5f, Screen.height * 0.47f, Screen.height * 0.27f, Screen.height * 0.4f);
        }

        // The prize on its way to its place in the HUD as the act flies out; where it has none it stays.
        private static Rect Fly(Rect from, Rect to, MomentFrame frame)
        {
            if (to.width <= 0f || frame.Flight <= 0f)
            {
                return from;
            }
            Vector2 centre = Vector2.Lerp(from.center, to.center, frame.Flight);
            float scale = Mathf.Lerp(1f, to.height / Mathf.Max(1f, from.height), frame.Flight);
            return Centred(centre.x, centre.y, from.width * scale, from.height * scale);
        }

        private static Rect Centred(float x, float y, float width, float height)
        {
            return new Rect(x - width / 2f, y - height / 2f, width, height);
        }
    }
}
