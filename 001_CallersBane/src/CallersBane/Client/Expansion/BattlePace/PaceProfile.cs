namespace CallersBane.Client.Expansion.BattlePace
{
	/// <summary>How fast one kind of battle animates, and which optimisations it gets.</summary>
	public sealed class PaceProfile
	{
		/// <summary>
		/// Private, so Normal and Fast are the only two profiles there are.
		/// </summary>
		private PaceProfile(float clockSpeed, bool concurrent, float blockStagger, int maxStartsPerFrame, float idleGrace, bool trimPauses)
		{
			this.ClockSpeed = clockSpeed;
			this.Concurrent = concurrent;
			this.BlockStagger = blockStagger;
			this.MaxStartsPerFrame = maxStartsPerFrame;
			this.IdleGrace = idleGrace;
			this.TrimPauses = trimPauses;
		}

		/// <summary>The speed the animation clock is set to while the battle is busy.</summary>
		public float ClockSpeed { get; }

		/// <summary>
		/// When false, the driver never takes a concurrent section and the game's own stepping runs
		/// every effect.
		/// </summary>
		public bool Concurrent { get; }

		/// <summary>Offset between the starts of the blocks inside one section.</summary>
		public float BlockStagger { get; }

		/// <summary>Caps the number of effects started in one frame.</summary>
		public int MaxStartsPerFrame { get; }

		/// <summary>How long the clock stays up after the last thing that was happening.</summary>
		public float IdleGrace { get; }

		/// <summary>Whether Pause answers with the shorter, fast duration.</summary>
		public bool TrimPauses { get; }

		/// <summary>The same as ClockSpeed; scales how long an attack may take before the
		/// watchdog moves on.</summary>
		public float TimeoutScale => ClockSpeed;

		/// <summary>Ordinary battles, tutorials and replays.</summary>
		public static readonly PaceProfile Normal =
				new PaceProfile(1.0f, false, 0f, 1, 0f, false);

		/// <summary>
		/// Multiplayer battles, and other battles when the setting is Fast: the clock runs at 1.5,
		/// up to 8 effects start per frame, and the clock stays up 0.3 seconds after activity
		/// stops.
		/// </summary>
		public static readonly PaceProfile Fast =
				new PaceProfile(1.5f, true, 0.15f, 8, 0.3f, true);

		/// <summary>Chooses from the game type and the setting: a replay and a tutorial are
		/// always played at normal speed, a multiplayer battle is Fast, and otherwise the
		/// setting decides.</summary>
		public static PaceProfile For(GameType gameType, BattleSpeed setting, bool replay)
			{
			// Checked before multiplayer, so a multiplayer replay plays at Normal.
			if (replay || gameType.isTutorial())
				return Normal;
			if (gameType.isMultiplayer())
				return Fast;
			return setting == BattleSpeed.Fast ? Fast : Normal;
			}

		/// <summary>
		/// The caller supplies both durations; the profile only picks one.
		/// </summary>
		public float Pause(float normalSeconds, float fastSeconds)
			{
			return TrimPauses ? fastSeconds : normalSeconds;
			}
		}
}
