/*
 * Attaches a CurseModifier that carries the amount, which is 1 by default. The tab title and the
 * description use the same value, so Curse(3) shows "Curse 3".
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment to add damage modifier for physical and poison damage.
    // Can specify amount.
    public class Curse : EnchantmentRule {
        private readonly int amount;

        public Curse() : this(1) {
        }

        public Curse(int amount) {
            this.amount = amount;
        }

        protected override List<Effect> Enchant(Unit unit) {
            Add(new CurseModifier(unit, amount));
            return new List<Effect>();
        }

        public override EnchantmentInfo GetEnchantmentInfo() {
            // Built fresh on each call from the readonly amount, so the info is available even
            // before Enchant has run.
            return new EnchantmentInfo("Curse " + amount.ToString(),
                "Physical and poison damage dealt to this unit is increased by " +
                    amount.ToString() + ".", GetEnchantmentType());
        }

        public override void SetDescArgs(DescBuilder descBuilder) {
            base.SetDescArgs(descBuilder);
            descBuilder.Amount(amount);
        }
    }
}
