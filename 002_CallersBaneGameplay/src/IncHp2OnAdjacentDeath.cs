/*
 * Enchantment that adds 2 health to the unit each time any unit on an adjacent tile is destroyed.
 * The health builds up on a modifier that starts at 0.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class IncHp2OnAdjacentDeath : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            IncHp incHp = new IncHp(unit, 0);
            Add(new IncHp2OnAdjacentDeathRule(unit, incHp));
            Add(incHp);
            return new List<Effect>();
        }

        internal class IncHp2OnAdjacentDeathRule : AnyUnitDestroyedRule
        {
            private readonly IncHp incHp;

            public IncHp2OnAdjacentDeathRule(Unit unit, IncHp incHp)
                : base(unit)
            {
                this.incHp = incHp;
            }

            public override bool IsTrigger(RemoveUnit e)
            {
                // There is no creature check here, so any destroyed unit counts as long as its
                // tile is adjacent.
                return base.IsTrigger(e) && e.Tile.IsAdjacentTo(Tile());
            }

            protected override List<Effect> Eval(RemoveUnit trigger)
            {
                // Example: three adjacent deaths give +6 health.
                incHp.SetAmount(incHp.Amount() + 2);
                return new List<Effect>();
            }
        }
    }
}
