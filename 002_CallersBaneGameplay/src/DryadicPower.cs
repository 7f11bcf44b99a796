/*
 * Enchantment for any creature that gives up one move use in exchange for +1 attack and +3 health.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class DryadicPower : EnchantmentRule
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            unit.MoveAbility().DecMaxUsages(1);
            Add(new IncAp(unit, 1));
            Add(new IncHp(unit, 3));
            return new List<Effect>();
        }

        public override void OnRemove()
        {
            // Gives back the move use taken in Enchant. The two calls must stay paired, or the
            // unit's move limit drifts after removal.
            Unit().MoveAbility().IncMaxUsages(1);
            base.OnRemove();
        }
    }
}
