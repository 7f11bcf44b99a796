using System.Collections.Generic;

namespace CallersBane.Client.Expansion.BattlePace
{
	/// <summary>Runs an attack section through one profile.  Normal leaves the game's own
	/// one-effect-at-a-time stepping alone.  Fast starts the next attack's animation while
	/// the current one is still playing, on whichever rows it does not touch, and shortens
	/// the pauses between effects.
	///
	/// The driver reaches the queue, the display, the clock and the units only through
	/// IBattlePaceHost.</summary>
	public sealed class BattlePaceDriver
		{
		private readonly IBattlePaceHost host;

		/// <summary>Kept between frames while its animations are still playing.  Null means
		/// there is nothing to continue and the next frame may take a fresh section.</summary>
		private AttackSection   section;

		/// <summary>An effect that was started and is still current on the host; the
		/// section waits until it stops being current, then advances its block.</summary>
		private EffectMessage   stuckEffect;
		/// <summary>
		/// -1 while nothing is stuck; it is set and cleared together with stuckEffect.
		/// </summary>
		private int             stuckBlock = -1;

		public PaceProfile Profile { get; private set; } = PaceProfile.Normal;

		/// <summary>Whether a section is in progress.</summary>
		public bool InSection => section != null;

		/// <summary>See PaceProfile.TimeoutScale.</summary>
		public float TimeoutScale => Profile.TimeoutScale;

		/// <summary>The speed last handed to the host, and the realtime until which the
		/// clock stays at the profile's speed.</summary>
		private float clockSpeed = 1f;
		/// <summary>
		/// Starts in the past, so a first frame with nothing going on keeps the clock at 1.
		/// </summary>
		private float fastUntil = float.NegativeInfinity;

		public BattlePaceDriver(IBattlePaceHost host)
		{
			this.host = host;
		}

		public void Configure(PaceProfile pace)
		{
			this.Profile = pace;
		}

		/// <summary>The pause under the current profile.</summary>
		public float Pause(float normalSeconds, float fastSeconds)
		{
			return Profile.Pause(normalSeconds, fastSeconds);
		}

		/// <summary>Advances the battle by one step.  Returns false when there is no section
		/// to run, leaving the queue untouched.</summary>
		public bool RunSection(EffectList queue)
		{
			// Runs before the section check, so the clock also drops back to 1 on frames with
			// nothing to run.
			UpdateClock(queue.Count);

			// A running section is continued before a new one is taken, so there is at most one at
			// a time.
			if (section == null && !TryBegin(queue))
				return false;

			Step();
			return true;
		}

		/// <summary>A unit's effect has finished.  Returns true when the unit was parked in
		/// the running section, whose block then advances.</summary>
		public bool OnUnitEffectDone(object unit)
		{
			if (section == null)
				return false;

			// -1 means the unit is not parked in this section.
			int block = section.ParkedOn(unit);
			if (block < 0)
				return false;

			section.Advance(block);
			return true;
		}

		/// <summary>When a parked unit is hit, the damage that follows its block is played as
		/// a fake hit and that block's watchdog is restarted.</summary>
		public bool OnUnitHit(object unit)
		{
			if (section == null)
				return false;

			int block = section.ParkedOn(unit);
			if (block >= 0 && section.Following(block) is EMDamageUnit damage)
				{
				host.PlayFakeHit(damage);
				section.Touch(block, host.Now);
				}

			// While a section runs this reports true, whether or not the unit was parked.
			return true;
		}

		/// <summary>Moves past every parked attack whose callback is overdue.</summary>
		public void RunWatchdog()
		{
			if (section == null)
				return;

			int block;
			// Loops until no block is overdue, so several late attacks are cleared in one call.
			while ((block = section.FirstOverdue(host.Now, Profile.TimeoutScale)) >= 0)
				{
				Log.warning("Battle pace: an attack did not call back in time, moving on");
				// The host lets go of the unit before its block moves on.
				host.Abandon(section.ParkedAttacker(block));
				section.Advance(block);
				}
		}

		public void End()
		{
			// Profile goes back to Normal, so the next battle needs Configure again.
			this.section    = null;
			this.stuckEffect = null;
			this.stuckBlock  = -1;
			this.Profile    = PaceProfile.Normal;
			// Through SetClock so the host is told when the speed was above 1.
			SetClock(1f);
		}

		// ----------------------------------------------------------------- clock

		private void UpdateClock(int queued)
		{
			float now = host.RealNow;
			// Any activity pushes the window IdleGrace past now. Under Fast, with the last
			// activity at realtime 10.0, the clock stays at 1.5 until 10.3.
			if (section != null || host.Current != null || queued > 0)
				fastUntil = now + Profile.IdleGrace;

			SetClock(now <= fastUntil ? Profile.ClockSpeed : 1f);
		}

		private void SetClock(float speed)
		{
			// Only changes reach the host, so it is not called on every frame.
			if (speed == clockSpeed)
				return;

			clockSpeed = speed;
			host.SetClockSpeed(speed);
		}

		// --------------------------------------------------------------- section

		private bool TryBegin(EffectList queue)
		{
			// Normal never takes sections, a running host effect must finish first, and a single
			// queued effect has nothing to overlap with.
			if (!Profile.Concurrent || host.Current != null || queue.Count < 2)
				return false;

			PaceEffect first = PaceEffectReader.Describe(queue.PeekAt(0));
			// A section must open with an attack; otherwise the queue is left to the game's own
			// stepping.
			if (first.Kind != PaceEffectKind.AttackStart)
				return false;

			// The whole queue is described and handed to the planner, but only the plan's
			// EffectCount effects are popped.
			var described = new List<PaceEffect>(queue.Count) { first };
			for (int i = 1; i < queue.Count; i++)
				described.Add(PaceEffectReader.Describe(queue.PeekAt(i)));

			SectionPlan plan = AttackSectionPlanner.Plan(described);
			if (plan.IsNone)
				return false;

			// Pops exactly the effects the plan covers; the rest stay queued for later frames.
			var effects = new List<EffectMessage>(plan.EffectCount);
			for (int i = 0; i < plan.EffectCount; i++)
				effects.Add(queue.PopFirst());

			section = new AttackSection(plan, effects, described, Profile.BlockStagger);
			return true;
		}

		private void Step()
		{
			if (stuckEffect != null)
				{
				// While it is still current, nothing starts this frame and the section cannot end.
				if (host.Current == stuckEffect)
					return;

				// The effect is no longer current, so its block is done.
				section.Advance(stuckBlock);
				stuckEffect = null;
				stuckBlock  = -1;
				}

			// Read once, so every start in this frame is scheduled from the same time.
			float now = host.Now;
			section.BeginFrame();

			// At most MaxStartsPerFrame starts per frame, 8 under Fast; a delay uses up one of
			// them.
			for (int starts = 0; starts < Profile.MaxStartsPerFrame; starts++)
				{
				if (!section.TryTakeNext(now, out int block, out EffectMessage effect, out PaceEffect described))
					break;

				if (described.Kind == PaceEffectKind.Delay)
					{
					// A delay never runs on the host; it only holds its block until now plus its
					// length.
					section.Wait(block, now + host.DelaySeconds((EMDelay)effect));
					continue;
					}

				host.Run(effect);

				// An effect that did not become current did not run; its block is passed.
				if (host.Current != effect)
					{
					section.Advance(block);
					continue;
					}

				if (described.Kind == PaceEffectKind.AttackStart)
					{
					// The animation is parked on its unit, which reports back when it is
					// done.  Without a unit there is nothing to wait for, so it counts as
					// already done.
					object unit = host.UnitAt(described.Source);
					// Called before the unit check, so the host is freed for the next start either
					// way.
					host.EndCurrent();
					if (unit == null)
						section.Advance(block);
					else
						section.Park(block, unit, now);
					}
				else
					{
					// Any other effect runs on the host; nothing more starts until it is
					// no longer current.
					stuckBlock  = block;
					stuckEffect = effect;
					break;
					}
				}

			// Not reached while an effect is stuck. Null lets the next frame take a fresh section.
			if (section.IsDone(now))
				section = null;
			}
		}
}
