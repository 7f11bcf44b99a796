/*
 * End conditions decide when one side of a game has won. Each condition is bound to a Target and
 * receives the game through SetGame. It finds its players either there or in OnInit, and any
 * CheckGameOver call may record a winner with SetWinner. The base class also builds the
 * description lines shown to players, from either side's point of view. Every condition here
 * reports IsFinal as true except the turn limit.
 */
using System;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The target side wins as soon as a check finds the opponent's Units() list empty. The players
	/// are resolved in SetGame, so they are set even before OnInit runs.
	/// </summary>
	public class ClearAllEndCondition : EndCondition {

		private readonly Target target;
		private Player appliesToPlayer;
		private Player otherPlayer;

		public ClearAllEndCondition(Target target) {
			this.target = target;
		}

		override
		public Target GetTarget() {
			return target;
		}

		override
		public void SetGame(Game game) {
			base.SetGame(game);
			this.appliesToPlayer = game.SetupPipe().GetPlayer(this.target);
			this.otherPlayer = GameUtil.OpponentFor(this.appliesToPlayer);
		}

		override
		public void CheckGameOver() {
			if (otherPlayer.Units().Count == 0) {
				SetWinner(appliesToPlayer);	
			}
		}

		override
		public bool IsFinal() {
			return true;
		}

		override
		public string Describe(bool fromYourPerspective) {
			return YouWinBy(fromYourPerspective) + "clearing the board.";
		}
	}

	/// <summary>
	/// The standard rule: destroy three of the opponent's idols.
	/// </summary>
	public class DefaultEndCondition : DestroyIdolsEndCondition {

		public DefaultEndCondition(Target target) : base(target, 3) {
		}
	}

	public class DestroyIdolsEndCondition : EndCondition {

		private readonly Target target;
		private readonly int numIdols;
		private Player appliesToPlayer;
		private Player otherPlayer;

		public DestroyIdolsEndCondition(Target target, int numIdols) {
			this.target = target;
			// Only 1 to 5 idols are accepted; any other number throws when the condition is built.
			if (numIdols < 1 || numIdols > 5) {
				throw new InvalidOperationException("Incorrect number of idols needed to win: " + numIdols);
			}
			this.numIdols = numIdols;
		}

		override
		public Target GetTarget() {
			return target;
		}

		/// <summary>
		/// Reads the stored game, so SetGame must have run first. The players are fixed here rather
		/// than in SetGame.
		/// </summary>
		override
		public void OnInit() {
			this.appliesToPlayer = game.SetupPipe().GetPlayer(this.target);
			this.otherPlayer = GameUtil.OpponentFor(this.appliesToPlayer);
		}

		override
		public void CheckGameOver() {
			// Counts destroyed idols on the opponent's board, so with numIdols 3 the target wins
			// once the third idol is gone.
			if (otherPlayer.Board.CountDestroyedIdols() >= numIdols) {
				SetWinner(appliesToPlayer);
			}
		}

		override
		public bool IsFinal() {
			return true;
		}

		override
		public string Describe(bool fromYourPerspective) {
			return YouWinBy(fromYourPerspective) + "destroying " + numIdols + " idols";
		}
	}

	public class DestroyUnitEndCondition : EndCondition {

		private readonly Target target;
		private readonly Position position;
		private Player appliesToPlayer;
		private Player otherPlayer;
		private Unit unit;

		/// <summary>
		/// Position.Get(row, col) names a tile on the opponent's board.
		/// </summary>
		public DestroyUnitEndCondition(Target target, int row, int col) {
			this.target = target;
			this.position = Position.Get(row, col);
		}

		override
		public Target GetTarget() {
			return target;
		}

		override
		public void SetGame(Game game) {
			base.SetGame(game);
			this.appliesToPlayer = game.SetupPipe().GetPlayer(this.target);
			this.otherPlayer = GameUtil.OpponentFor(this.appliesToPlayer);
		}

		override
		public void OnInit() {
			// The unit on that tile when OnInit runs is remembered and checked from then on. An
			// empty tile throws ArgumentException.
			unit = otherPlayer.Board.TileFor(position).Unit;
			if (unit == null) {
				throw new ArgumentException("DestroyUnitEndCondition: No unit was found in pos " + position + ".");
			}
		}

		override
		public void CheckGameOver() {
			// Nothing is checked until OnInit has found the unit.
			if (unit == null) {
				return;
			}
			if (unit.IsRemoved()) {
				SetWinner(appliesToPlayer);
			}
		}

		override
		public bool IsFinal() {
			return true;
		}

		override
		public string Describe(bool fromYourPerspective) {
			// Reads the remembered unit's card name, so OnInit must have run first.
			return YouWinBy(fromYourPerspective) + "destroying the " + unit.Card.Type.Name;
		}
	}

	/// <summary>
	/// Base class for all end conditions. Calls come in the order SetGame, then OnInit, then
	/// CheckGameOver as often as needed. The winner stays null until a check sets it.
	/// </summary>
	public abstract class EndCondition : Setup {

		private Player winner;
		protected Game game;

		public abstract Target GetTarget();
		public abstract void CheckGameOver();
		public abstract bool IsFinal();
		public abstract string Describe(bool fromYourPerspective);

		public virtual void SetGame(Game game) {
			this.game = game;
		}

		public virtual void OnInit() {
		}

		public Player Winner() {
			return winner;
		}

		public void SetWinner(Player winner) {
			this.winner = winner;
		}

		protected static string YouWinBy(bool fromYourPerspective) {
			return You(fromYourPerspective, "win by ", "wins by ");
		}

		protected static string You(bool fromYourPerspective) {
			return You(fromYourPerspective, "", "");
		}

		/// <summary>
		/// Builds the leading bullet of a description: true gives "- You " plus the you text, and
		/// false gives "- Your opponent " plus the opponent text. So YouWinBy(false) yields "- Your
		/// opponent wins by ".
		/// </summary>
		protected static string You(bool fromYourPerspective, string you, string opponent) {
			if (!fromYourPerspective) {
				return "- Your opponent " + opponent;
			}
			return "- You " + you;
		}
	}

	/// <summary>
	/// The target side wins by surviving until a given round.
	/// </summary>
	public class SurviveToRoundCondition : EndCondition {

		private readonly Target target;
		private readonly int round;
		private Player player;

		public SurviveToRoundCondition(Target target, int round) {
			this.target = target;
			this.round = round;
		}

		override
		public Target GetTarget() {
			return target;
		}

		override
		public void OnInit() {
			this.player = game.SetupPipe().GetPlayer(this.target);
		}

		override
		public void CheckGameOver() {
			// Integer division turns the turn number into a round: turns 1 and 2 give round 1, and
			// turns 3 and 4 give round 2. With round 3, the target wins at the first check on turn
			// 5, since (5 + 1) / 2 = 3.
			if ((game.Turn + 1) / 2 >= round) {
				SetWinner(player);
			}
		}

		override
		public bool IsFinal() {
			return true;
		}

		override
		public string Describe(bool fromYourPerspective) {
			return You(fromYourPerspective, "win", "wins") + " by reaching round " + round;
		}
	}

	/// <summary>
	/// Turn limit for the target side: if it has not won in time, its opponent is declared the
	/// winner.
	/// </summary>
	public class TurnEndCondition : EndCondition {

		private readonly Target target;
		private readonly int endAtTurn;
		private Player otherPlayer;

		public TurnEndCondition(Target target, int endAtTurn) {
			this.target = target;
			this.endAtTurn = endAtTurn;
		}

		override
		public Target GetTarget() {
			return target;
		}

		override
		public void OnInit() {
			this.otherPlayer = GameUtil.OpponentFor(game.SetupPipe().GetPlayer(this.target));
		}

		override
		public void CheckGameOver() {
			// Checked only while the opponent is the active player, with Turn / 2 as the count.
			// With endAtTurn 3, the opponent wins at the first such check where Turn is 6 or more.
			if (game.ActivePlayer == otherPlayer && game.Turn / 2 >= endAtTurn) {
				SetWinner(otherPlayer);
			}
		}

		override
		public bool IsFinal() {
			return false;
		}

		override
		public string Describe(bool fromYourPerspective) {
			return You(fromYourPerspective, "need", "needs") + " to win in " + endAtTurn + " turns.";
		}
	}

}
