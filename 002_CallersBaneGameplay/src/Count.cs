/*
 * Adds NoCountdown to the unit, plus a rule that changes its armor by the signed amount at each
 * turn begin. The description turns the sign into "up" or "down" wording.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the counter and recounter cards.  Buffs the turn start
    // AC change amount, and removes the turn end AC countdown.
    public class Count : EnchantmentRule {
        private readonly int amount;

        public Count(int amount) {
            this.amount = amount;
        }

        public override void SetDescArgs(DescBuilder descBuilder) {
            string changeStr = amount > 0 ? "up" : "down";
            int amountMag = amount < 0 ? -amount : amount;
            // Amount 2 gives "up 2", amount -1 gives "down", and amount 1 gives "up". The
            // magnitude only appears above 1, and 0 reads as "down".
            descBuilder.Set("AMOUNT", amountMag > 1 ? changeStr + " " + amountMag.ToString() : changeStr);
            // Only a positive amount adds the "instead of down" phrase; otherwise the phrase is
            // empty.
            descBuilder.Set("INSTEAD_OF_DOWN", amount > 0 ? "instead of down" : "");
            base.SetDescArgs(descBuilder);
        }

        protected override List<Effect> Enchant(Unit unit) {
            Add(new NoCountdown());
            Add(new CountRule(amount, unit));
            return new List<Effect>();
        }

        private class CountRule : TurnBeginPhaseRule {
            private readonly int amount;

            public CountRule(int amount, Unit unit) : base(unit) {
                this.amount = amount;
            }

            public override List<Effect> Eval() {
                // Returns the ModifyAc effects for each turn begin, so a negative amount lowers
                // armor every turn.
                return Unit().ModifyAc(amount);
            }
        }
    }
}
