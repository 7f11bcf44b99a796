/*
 * When the enchanted unit is damaged by a creature with an undefined attack type, the attacker
 * gets Curse(3), credited to this card.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the bar wench card.
    public class CurseAttacker : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new CurseAttackerRule(unit, Card()));
            return new List<Effect>();
        }

        private class CurseAttackerRule : UnitDamagedRule {
            // The rule's card.
            private Card card;

            public CurseAttackerRule(Unit unit, Card card) : base(unit) {
                this.card = card;
            }

            protected override bool IsTrigger(DamageUnit e) {
                // The attacker must exist, must not be removed and must be a creature. The hit
                // must also be aimed at this unit.
                return Unit().Equals(e.TargetUnit) &&
                    e.AttackerUnit != null &&
                    !e.AttackerUnit.IsRemoved() &&
                    e.AttackType == AttackType.UNDEFINED &&
                    e.AttackerUnit.Card.IsCreature();
            }

            /// <summary>
            /// Returning true lets the curse land even when the hit kills the enchanted unit.
            /// </summary>
            public override bool TriggerAfterDeath() {
                return true;
            }

            public override List<Effect> Eval(Effect trigger) {
                DamageUnit damage = (DamageUnit) trigger;
                // The cast relies on IsTrigger(DamageUnit) having accepted this trigger.
                return BuffUnit(new Curse(3), damage.AttackerUnit, card);
            }
        }
    }
}
