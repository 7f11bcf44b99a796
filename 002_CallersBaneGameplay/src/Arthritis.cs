/*
 * Attaches a rule that fires whenever its DealDamageRule base fires for the enchanted unit. It
 * deals magical damage to the unit itself equal to the unit's base armor (BaseAc), credited to
 * this card. With a base armor of 0 the damage amount is 0.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for arthritis.
    public class Arthritis : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new ArthritisEventRule(unit, Card()));
            return new List<Effect>();
        }

        internal class ArthritisEventRule : DealDamageRule {
            private readonly Card card;

            internal ArthritisEventRule(Unit unit, Card card) : base(unit) {
                this.card = card;
            }

            public override List<Effect> Eval(Effect trigger) {
                return Unit().Damage(AttackType.UNDEFINED, DamageType.MAGICAL, Unit().BaseAc(), card);
            }
        }
    }
}
