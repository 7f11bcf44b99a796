namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>game_timer</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>game_timer:$seconds</c> to the setups, either as a
	/// <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'game_timer:$seconds'</c>.
	/// </para>
	/// </summary>
	public class GameTimerSetup : TimerSetup {
		/// <summary>
		/// Remaining budget for the whole game; unlike the per-turn timer it is spent down by every
		/// turn and never refilled.
		/// </summary>
		private readonly int seconds;

		public GameTimerSetup(int seconds) {
			this.seconds = seconds;
		}

		public override TurnTimer Create() {
			return new GameTimer(seconds);
		}

		public override string Describe() {
			return "- You have " + seconds + " seconds to spend during the game.\n";
		}

		private class GameTimer : TurnTimer {
			private int seconds;

			public GameTimer(int seconds) {
				this.seconds = seconds;
			}

			/// <summary>
			/// Subtracts without a floor, so an overrun leaves the count negative, e.g. 10 left
			/// minus 12 used gives -2.
			/// </summary>
			public void ElapseTurn(int usedSeconds) {
				seconds -= usedSeconds;
			}

			public int SecondsLeft() {
				return seconds;
			}

			/// <summary>
			/// Running out of the game budget ends the game rather than just the turn.
			/// </summary>
			public TurnTimer.TimeoutAction GetTimeoutAction() {
				return TurnTimer.TimeoutAction.GameOver;
			}
		}
	}
}
