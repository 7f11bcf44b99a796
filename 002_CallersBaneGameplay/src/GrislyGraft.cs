/*
 * Enchantment for the player's creatures that kills every creature adjacent to the unit and gives
 * it attack and health equal to the number of creatures targeted.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class GrislyGraft : EnchantmentRule
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return PlayerCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            List<Effect> ret = new List<Effect>();
            List<Unit> units = unit.Tile().Adjacent().UnitFilter().Creatures().Units();
            foreach (Unit u in units)
            {
                ret.AddRange(u.Kill(Card()));
            }
            
            // The count comes from the list taken before the kills resolve; for example, two
            // neighbours give +2/+2.
            Add(new IncAp(unit, units.Count));
            Add(new IncHp(unit, units.Count));
            return ret;
        }
    }
}
