/*
 * Takes the caster's next creature card and creates it directly on a chosen empty tile of their
 * side, with health set to 2.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class SomataShift : SpellRule
	{
        private static readonly IUnitCreated unitCreated = new SetHp(2);

        protected override SelectableTiles SelectableTilesRaw()
		{
			return PlayerEmptySel();
		}

		protected override List<Effect> Eval(DataMap data)
		{
            Card nextCreature = CardUtil.GetNextOf(Player(), CardUtil.CreaturePredicate);
            // With no creature left, nothing is removed and no effects are returned.
            if(nextCreature == null) {
				return new List<Effect>();
			}

            // The card is removed from the player before the unit is created from it.
            CardUtil.RemoveCardFrom(Player(), nextCreature, true, true);
            return UnitUtil.CreateDirectly(Game, nextCreature, data.Tile1(Game), unitCreated);
		}
	}
}
