/*
 * Holds a game's end conditions, passes SetGame and OnInit on to each of them, and then polls them
 * for a winner. The first winner found is kept for good. The two CustomSetting subclasses define
 * named rule switches together with their description lines.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
	public class EndConditions : Setup {

		private readonly List<EndCondition> endConditions;
		private Player winner;
		protected Game game;
		private bool isInitialized;

		public EndConditions(List<EndCondition> endConditions) {
			this.endConditions = endConditions;
		}

		/// <summary>
		/// Returns the first condition whose target matches, or null when none does.
		/// </summary>
		public EndCondition Get(Target target) {
			foreach (EndCondition endCondition in endConditions) {
				if (endCondition.GetTarget() == target) {
					return endCondition;
				}
			}
			return null;
		}

		public void SetGame(Game game) {
			this.game = game;
			foreach (EndCondition endCondition in endConditions) {
				endCondition.SetGame(game);
			}
		}

		public void OnInit() {
			foreach (EndCondition endCondition in endConditions) {
				endCondition.OnInit();
			}
			isInitialized = true;
		}

		public void CheckGameOver() {
			// Checks are skipped until OnInit has run, and also once a winner is known. The first
			// winner therefore sticks, whether a condition found it or SetWinner set it.
			if (winner != null || !isInitialized) {
				return;
			}
			// Conditions are polled in list order, and polling stops at the first one that reports
			// a winner. Conditions later in the list are not checked in that call.
			foreach (EndCondition endCondition in endConditions) {
				endCondition.CheckGameOver();
				if (endCondition.Winner() != null) {
					winner = endCondition.Winner();
					return;
				}
			}
		}

		public Player Winner() {
			return winner;
		}

		public void SetWinner(Player winner) {
			this.winner = winner;
		}

		public bool IsGameOver() {
			return Winner() != null;
		}

		public bool IsInitialized() {
			return isInitialized;
		}

		/// <summary>
		/// Null while there is no winner. Otherwise it returns whichever of White and Black is not
		/// the winner, so any winner other than White makes White the loser.
		/// </summary>
		public Player Loser() {
			if (winner == null) {
				return null;
			}
			if (winner != game.White) {
				return game.White;
			}
			return game.Black;
		}

		public bool Has<T>(Target target) where T : EndCondition {
			return Get<T>(target) != null;
		}

		/// <summary>
		/// Like Get(target), but the condition must also be of type T. A DefaultEndCondition is
		/// therefore found by Get&lt;DestroyIdolsEndCondition&gt;.
		/// </summary>
		public EndCondition Get<T>(Target target) where T : EndCondition {
			foreach (EndCondition endCondition in endConditions) {
				if (endCondition.GetTarget() == target && endCondition is T) {
					return endCondition;
				}
			}
			return null;
		}

		public List<EndCondition> All() {
			return endConditions;
		}
	}

	public class LimitlessWild : CustomSetting {

		public const string Id = "limitless_wild";

		public LimitlessWild() : base(LimitlessWild.Id, "- Limitless Wild.\n") { }
	}

	public class NoWildSacrifice : CustomSetting {

		public const string Id = "no_wild_sacrifice";

		public NoWildSacrifice() : base(NoWildSacrifice.Id, "- No sacrificing for Wild.\n") { }
	}
}
