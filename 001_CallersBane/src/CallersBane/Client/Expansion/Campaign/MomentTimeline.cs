using System;
using System.Collections.Generic;

namespace CallersBane.Client.Expansion.Campaign
{
	/// <summary>
	/// One Moment's showtime as pure numbers: when it starts and whether the rites build, when the pictures'
	/// slam lands, the beats after it, and when it gives way. No Unity, no clock.
	/// </summary>
	public sealed class MomentTimeline
	{
		public const string CueRumble = "rumble";
		public const string CueBurn = "burn";
		public const string CueSlam = "slam";
		public const string CueTally = "tally";
		public const string CueTallyEnd = "tallyEnd";
		public const string CueLand = "land";

		/// <summary>The burn's own length.</summary>
		public const float BurnSeconds = 0.6666667f;

		/// <summary>Where the burn begins.</summary>
		const float BurnStart = 0.6f;

		public const float BurnEnd = BurnStart + BurnSeconds;

		/// <summary>How long the gold count-up runs.</summary>
		const float TallySeconds = 1f;

		public MomentTimeline(RoadMoment moment, float start)
		{
			Moment = moment;
			Start = start;
			var ending = moment.Ending;
			// Only an ending builds when it is "fulfilled"; any other Moment builds when its
			// weight is Epic.
			Builds = ending ? moment.Kind == "fulfilled" : moment.Weight == MomentWeight.Epic;
			// First match wins: a transformed Moment slams 0.15s after the burn ends (about
			// 1.42s), ahead of the ending and weight rules.
			Slam = moment.Kind == "transformed" ? BurnEnd + 0.15f
				: moment.Kind == "fulfilled" ? 1.25f
				: ending ? 0.8f
				: Builds ? 0.75f
				: moment.Weight == MomentWeight.Big ? 0.45f : 0.3f;
			CaptionAt = Slam + 0.35f;
			HasTally = moment.Kind == "victory" && moment.GoldGained > 0;
			TallyStart = CaptionAt + 0.15f;
			// Hold counts from the slam, so a later slam pushes every later beat back with it.
			Hold = Slam + (ending ? 2.8f : moment.Weight == MomentWeight.Small ? 1.6f : moment.Weight == MomentWeight.Big ? 2.5f : 3.2f);
			// A victory's hold waits for the count-up plus 0.6s; with Slam 0.3 the tally runs 0.8
			// to 1.8, so Hold becomes at least 2.4.
			if (HasTally) Hold = Math.Max(Hold, TallyStart + TallySeconds + 0.6f);
			// End is always after Hold, so the fly-out division in At never divides by zero.
			End = Hold + (ending ? 0.8f : 0.55f);
		}

		/// <summary>The Moment this shows.</summary>
		public RoadMoment Moment { get; }

		/// <summary>When the Moment goes up, on the caller's clock.</summary>
		public float Start { get; private set; }

		/// <summary>
		/// Whether the rites build up before the slam; only a building Moment sounds the rumble.
		/// </summary>
		public bool Builds { get; }

		/// <summary>When the picture flies in and slams.</summary>
		public float Slam { get; }

		/// <summary>When the caption sentence lands.</summary>
		public float CaptionAt { get; }

		/// <summary>
		/// True only for a victory that gained gold.
		/// </summary>
		public bool HasTally { get; }

		/// <summary>When the gold count-up starts.</summary>
		public float TallyStart { get; }

		/// <summary>When the picture starts to go.</summary>
		public float Hold { get; }

		/// <summary>When the act is over for good.</summary>
		public float End { get; }

		/// <summary>Seconds since the act began.</summary>
		public float Local(float now)
		{
			return now - Start;
		}

		/// <summary>
		/// True once the local time reaches End, including after a skip.
		/// </summary>
		public bool Done(float now)
		{
			return Local(now) >= End;
		}

		/// <summary>
		/// Skip to the hold, or to the last beat when already past it.
		/// </summary>
		public float Skip(float now)
		{
			var here = Local(now);
			// Before the hold, jump to it; past it, jump to 0.3s before End unless already later,
			// so a second skip never moves time backwards.
			var skip = here < Hold ? Hold : Math.Max(here, End - 0.3f);
			// Shifting Start rather than keeping an offset makes every later Local, Cues and At
			// call see the skipped time.
			Start = now - skip;
			return skip;
		}

		/// <summary>Every cue whose time falls in (from, to], in order.</summary>
		public List<string> Cues(float from, float to)
		{
			var cues = new List<string>();

			void At(float time, string cue)
			{
				// Half-open (from, to]: a cue exactly on a frame boundary fires in one window
				// only, never twice.
				if (time > from && time <= to) cues.Add(cue);
			}

			// The rumble belongs to the Moment's own start, so it fires only in the window that
			// crosses local zero.
			if (Builds && from < 0 && to >= 0) cues.Add(CueRumble);
			if (Moment.Kind == "transformed") At(BurnStart, CueBurn);
			At(Slam, CueSlam);
			if (HasTally) { At(TallyStart, CueTally); At(TallyStart + TallySeconds, CueTallyEnd); }
			// The land cue sounds 0.15s before the act is over.
			At(End - 0.15f, CueLand);
			return cues;
		}

		/// <summary>Everything the renderer draws at a given second.</summary>
		public MomentFrame At(float now)
		{
			var local = Local(now);
			var ending = Moment.Ending;
			var frame = new MomentFrame();
			var flown = Clamp01((local - Hold) / (End - Hold));
			frame.Out = SmoothStep(flown);
			frame.Flight = EaseInCubic(flown);
			frame.Dim = SmoothStep(Clamp01(local / (ending ? 0.8f : 0.25f))) * (1 - frame.Out);
			// The picture fades in over 80% of the slam time, but never faster than 0.2s.
			frame.Picture = SmoothStep(Clamp01((local - 0.05f) / Math.Max(0.2f, Slam * 0.8f))) * (1 - frame.Out);
			frame.PictureScale = 1.08f - 0.08f * EaseOutCubic(Clamp01(local / (Slam + BurnStart)));
			frame.Rays = ending ? 0 : frame.Picture * SmoothStep(Clamp01((local - Slam + 0.2f) / 0.4f));
			frame.Spin = local * 12;
			var since = local - Slam;
			// An ending that is not "fulfilled" flashes at 35% strength.
			frame.Flash = since < 0 ? 0 : (1 - EaseOutCubic(Clamp01(since / 0.35f))) * (ending && Moment.Kind != "fulfilled" ? 0.35f : 1f);
			frame.Title = since < 0 ? 0 : Clamp01(since / 0.1f) * (1 - frame.Out);
			// The title drops from 1.6 to 1.0 scale, overshooting on the way through EaseOutBack.
			frame.TitleScale = since < 0 ? 1.6f : 1.6f - BurnStart * EaseOutBack(Clamp01(since / 0.3f));
			frame.Ghost = since < 0 ? 0 : 0.8f * (1 - Clamp01(since / BurnStart));
			frame.GhostScale = 1 + 0.75f * Clamp01(since / BurnStart);
			frame.Prize = since < 0 ? 0 : Clamp01(since / 0.15f);
			frame.PrizeScale = (since < 0 ? BurnStart : BurnStart + 0.4f * EaseOutBack(Clamp01(since / 0.35f))) * (1 - 0.85f * frame.Flight);
			frame.Burn = Moment.Kind == "transformed" ? Clamp01((local - BurnStart) / BurnSeconds) : 0f;
			frame.Ashes = Moment.Kind == "transformed" && local >= BurnEnd ? 1 - Clamp01((local - BurnEnd) / 0.4f) : 0f;
			frame.Caption = SmoothStep(Clamp01((local - CaptionAt) / 0.3f)) * (1 - frame.Out);
			// Without a tally the count reads as finished (1).
			frame.Tally = HasTally ? EaseOutCubic(Clamp01((local - TallyStart) / TallySeconds)) : 1f;
			return frame;
		}

		public static float Clamp01(float v)
		{
			return v < 0 ? 0 : v > 1 ? 1 : v;
		}

		public static float SmoothStep(float t)
		{
			return t * t * (3 - 2 * t);
		}

		public static float EaseOutCubic(float t)
		{
			return 1 - (1 - t) * (1 - t) * (1 - t);
		}

		public static float EaseInCubic(float t)
		{
			return t * t * t;
		}

		public static float EaseOutBack(float t)
		{
			const float Overshoot = 1.70158f;
			// At t=0 this gives 0 and at t=1 gives 1, swinging past 1 in between.
			return 1 + (Overshoot + 1) * (t - 1) * (t - 1) * (t - 1) + Overshoot * (t - 1) * (t - 1);
		}
	}
}
