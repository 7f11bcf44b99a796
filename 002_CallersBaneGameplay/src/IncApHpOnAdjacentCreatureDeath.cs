/*
 * Enchantment that gives the unit +1 attack and +1 health each time a creature on an adjacent tile
 * is destroyed. Both modifiers start at 0, and the event rule holds references to them and raises
 * their amounts, so the gains build up for as long as the enchantment lasts.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class IncApHpOnAdjacentCreatureDeath : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            IncAp incAp = new IncAp(unit, 0);
            IncHp incHp = new IncHp(unit, 0);
            Add(new IncApHpOnAdjacentCreatureDeathRule(unit, incAp, incHp));
            Add(incAp);
            Add(incHp);
            return new List<Effect>();
        }

        internal class IncApHpOnAdjacentCreatureDeathRule : AnyUnitDestroyedRule
        {
            private readonly IncAp incAp;
            private readonly IncHp incHp;

            public IncApHpOnAdjacentCreatureDeathRule(Unit unit, IncAp incAp, IncHp incHp)
                : base(unit)
            {
                this.incAp = incAp;
                this.incHp = incHp;
            }

            public override bool IsTrigger(RemoveUnit e)
            {
                // Adds two checks to the base trigger: the unit must be a creature, and its tile
                // must be adjacent to this unit's current tile.
                return base.IsTrigger(e) && e.Unit.Card.IsCreature() &&
                    e.Tile.IsAdjacentTo(Tile());
            }

            protected override List<Effect> Eval(RemoveUnit trigger)
            {
                // Example: after two adjacent creature deaths, both amounts read 2.
                incAp.SetAmount(incAp.Amount() + 1);
                incHp.SetAmount(incHp.Amount() + 1);
                return new List<Effect>();
            }
        }
    }
}
