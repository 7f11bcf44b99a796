namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>hourglass</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>hourglass:$seconds</c> to the setups, either as a
	/// <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'hourglass:$seconds'</c>.
	/// </para>
	/// </summary>
	public class HourglassTimerSetup : TimerSetup {
		/// <summary>
		/// Full capacity of the hourglass; the live count starts at half of it.
		/// </summary>
		private readonly int totalSeconds;
		private int seconds;

		public HourglassTimerSetup(int seconds) {
			// Integer division, so an odd total loses a second: 61 starts each side at 30.
			this.seconds = seconds / 2;
			this.totalSeconds = seconds;
		}

		public override TurnTimer Create() {
			// Both timers made from one setup wrap this same instance, so the two players share
			// one hourglass.
			return new HourglassTimer(this);
		}

		public override string Describe() {
			return "- " + totalSeconds + "s hourglass timer.\n";
		}

		/// <summary>
		/// Models flipping the glass: what one side did not use becomes the other side's time.
		/// Example with total 60 and 30 left, using 10 leaves 20, and the next turn gets 60 - 20 =
		/// 40.
		/// </summary>
		private void Flip(int usedSeconds) {
			seconds -= usedSeconds;
			seconds = totalSeconds - seconds;
		}

		private int SecondsLeft() {
			return seconds;
		}

		private class HourglassTimer : TurnTimer {
			/// <summary>
			/// Shared state lives on the outer setup, not here; see Create.
			/// </summary>
			private readonly HourglassTimerSetup outer;

			public HourglassTimer(HourglassTimerSetup outer) {
				this.outer = outer;
			}

			public void ElapseTurn(int usedSeconds) {
				outer.Flip(usedSeconds);
			}

			public int SecondsLeft() {
				return outer.SecondsLeft();
			}

			public TurnTimer.TimeoutAction GetTimeoutAction() {
				return TurnTimer.TimeoutAction.GameOver;
			}
		}
	}
}
