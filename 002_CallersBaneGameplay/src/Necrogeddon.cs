/*
 * Replaces each non-boss creature on the caster's board with a Husk through KillAndSpawn.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Necrogeddon : UntargetedSpell
	{
        /// <summary>
        /// One shared SetCountdown(0) hook is passed to every spawn, so each Husk is created with
        /// countdown 0.
        /// </summary>
        readonly IUnitCreated haste = new SetCountdown(0);
        protected override List<Effect> Eval()
		{
			List<Effect> effects = new List<Effect>();
			foreach (Unit unit in Player().Board.Tiles().UnitFilter().Creatures().NonBoss())
			{
				effects.AddRange(UnitUtil.KillAndSpawn(unit, Card(), Game.Cards.ByName("Husk"), haste));
			}
			return effects;
		}
    }
}
