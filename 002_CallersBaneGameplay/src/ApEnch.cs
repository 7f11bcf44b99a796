/*
 * Adds a lasting AP change of the given amount to the target through an IncAp rule. The
 * description shows the amount with its sign, so ApEnch(-2) reads as a reduction of 2.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment that grants ap to the target unit.
    public class ApEnch : EnchantmentRule {
        private readonly int amount;

        public ApEnch(int amount) {
            this.amount = amount;
        }

        protected override List<Effect> Enchant(Unit unit) {
            Add(new IncAp(unit, amount));
            return new List<Effect>();
        }

        public override void SetDescArgs(DescBuilder descBuilder) {
            descBuilder.SignedAmount(amount);
            base.SetDescArgs(descBuilder);
        }
    }
}
