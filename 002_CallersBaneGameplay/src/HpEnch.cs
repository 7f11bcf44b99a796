/*
 * Reusable enchantment that adds a fixed health change, which may be negative, and reports it as a
 * signed description amount.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class HpEnch : EnchantmentRule
    {
        private readonly int amount;

        public HpEnch(int amount)
        {
            this.amount = amount;
        }

        /// <summary>
        /// Subclasses such as Fungify add their own modifiers and then call this.
        /// </summary>
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new IncHp(unit, amount));
            return new List<Effect>();
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.SignedAmount(amount);
            base.SetDescArgs(descBuilder);
        }
    }
}
