/*
 * Main-phase view that adds turn state read live from the core game: whether a sacrifice has been
 * made this turn, and the seconds left.
 */
using CallersBane.Gameplay;
using battle.ai;

namespace battle.phase
{

	public class MainGamePhase : GamePhase
	{
		internal MainGamePhase(Game game) : base(game)
		{
		}

		public bool HasSacrificed()
		{
			return game.Core.HasSacrificedThisTurn;
		}

		public int SecondsLeft()
		{
			return game.Core.SecondsLeft();
		}
	}

}
