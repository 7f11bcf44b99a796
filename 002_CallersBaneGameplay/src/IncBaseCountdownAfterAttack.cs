/*
 * Enchantment that raises the unit's base countdown by 1 after each attack phase. It uses an
 * IncBaseAc modifier shared with the phase rule and shows the current base countdown on an
 * enchantment tab.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class IncBaseCountdownAfterAttack : EnchantmentRule
    {
        public override bool ShowEnchantmentTab()
        {
            return true;
        }

        public override EnchantmentInfo GetEnchantmentInfo()
        {
            // The text is built on each call, so it shows the live BaseAc value, for example "Base
            // Countdown is 4".
            return new EnchantmentInfo(Card().Type.Name, "Base Countdown is " + Unit().BaseAc().ToString(), GetEnchantmentType());
        }
        
        protected override List<Effect> Enchant(Unit unit)
        {
            IncBaseAc modifier = new IncBaseAc(unit, 0);
            Add(modifier);
            Add(new IncBaseCountdownAfterAttackRule(unit, modifier));
            return new List<Effect>();
        }

        class IncBaseCountdownAfterAttackRule : AttackPhaseRule
        {
            private readonly IncBaseAc modifier;

            public IncBaseCountdownAfterAttackRule(Unit unit, IncBaseAc modifier)
                : base(unit)
            {
                this.modifier = modifier;
            }

            public override List<Effect> Eval()
            {
                // The amount only ever grows in this code; after three attack phases it is +3.
                modifier.SetAmount(modifier.Amount() + 1);
                return new List<Effect>();
            }
        }
    }
}
