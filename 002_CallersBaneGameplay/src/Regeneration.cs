/*
 * Heals the unit by a fixed amount at each turn begin; the amount is set per instance.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class Regeneration : EnchantmentRule {
        private readonly int amount;
        
        public Regeneration(int amount) {
            this.amount = amount;
        }
        
        protected override List<Effect> Enchant(Unit unit) {
            Add(new HealAtTurnBegin(unit, amount, Card()));
            return new List<Effect>();
        }
        
        public override void SetDescArgs(DescBuilder descBuilder) {
            base.SetDescArgs(descBuilder);
            // Passes the same amount into the card description, so the text matches the heal.
            descBuilder.Amount(amount);
        }
    }
}
