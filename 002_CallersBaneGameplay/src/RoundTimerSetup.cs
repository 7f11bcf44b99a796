namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>timer</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>timer:$seconds</c> to the setups, either as a
	/// <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'timer:$seconds'</c>.
	/// </para>
	/// </summary>
	public class RoundTimerSetup : TimerSetup {
		/// <summary>
		/// int.MaxValue marks an unlimited round, which Describe reports differently.
		/// </summary>
		private readonly int seconds;

		public RoundTimerSetup(int seconds) {
			this.seconds = seconds;
		}

		public int Seconds() {
			return seconds;
		}

		public override TurnTimer Create() {
			return new RoundTimer(seconds);
		}

		public override string Describe() {
			if (seconds != int.MaxValue) {
				return "- You have " + seconds + "s to complete your turn.\n";
			}
			return "- The round time is unlimited.\n";
		}

		private class RoundTimer : TurnTimer {
			private readonly int seconds;

			public RoundTimer(int seconds) {
				this.seconds = seconds;
			}

			/// <summary>
			/// Each turn gets the full allowance again, so used time is deliberately not tracked.
			/// </summary>
			public void ElapseTurn(int usedSeconds) {
			}

			public int SecondsLeft() {
				return seconds;
			}

			/// <summary>
			/// Timing out only passes the turn, unlike the game and hourglass timers.
			/// </summary>
			public TurnTimer.TimeoutAction GetTimeoutAction() {
				return TurnTimer.TimeoutAction.TurnOver;
			}
		}
	}
}
