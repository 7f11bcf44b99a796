/*
 * Sacrifices a friendly creature. It first clears the persistent rules of every player, then draws
 * the caster's next 2 creatures, then kills the chosen unit.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class RekindledSpirit : FriendUnitSpell
	{
		private const int NumCreatures = 2;

        protected override SelectableTiles SelectableTilesRaw()
		{
			return PlayerCreaturesSel();
		}

		protected override List<Effect> Eval(Tile t)
		{
			foreach (Player player in Game.Players())
			{
				// The rules of both players are cleared, not just the opponent's.
				player.RemoveRules();
			}
			for (int i = 0; i < NumCreatures; i++)
			{
				CardUtil.DrawNextCreature(Player());
			}
			return t.KillUnit(Card());
		}
    }
}
