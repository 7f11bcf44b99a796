/*
 * Enchantment that adds 1 attack and 1 health to the unit each time its DealDamageRule fires. The
 * gains build up on one combined IncApHp modifier that starts at 0/0.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class IncApHpOnDealDamage : EnchantmentRule
    {
        private const int IncAmount = 1;

        protected override List<Effect> Enchant(Unit unit)
        {
            IncApHp incApHp = new IncApHp(unit, 0, 0);
            Add(new IncApHpOnDealDamageRule(unit, incApHp, IncAmount));
            Add(incApHp);
            return new List<Effect>();
        }

        internal class IncApHpOnDealDamageRule : DealDamageRule
        {
            /// <summary>
            /// This is the same instance added in Enchant, so changes made here show up on the
            /// unit.
            /// </summary>
            private readonly IncApHp incApHp;
            private readonly int incAmount;

            public IncApHpOnDealDamageRule(Unit unit, IncApHp incApHp, int incAmount)
                : base(unit)
            {
                this.incApHp = incApHp;
                this.incAmount = incAmount;
            }

            public override List<Effect> Eval(Effect trigger)
            {
                // Example: three damage events bring the modifier to 3/3.
                incApHp.SetAp(incApHp.Ap() + incAmount);
                incApHp.SetHp(incApHp.Hp() + incAmount);
                return new List<Effect>();
            }
        }
    }
}
