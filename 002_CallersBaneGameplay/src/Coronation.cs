/*
 * Targets one of the caster's creatures. It sets base armor to 1, adds +6 AP and +6 HP, and
 * attaches a rule that, when the creature is destroyed, kills every idol of its owner that is
 * still standing.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the coronation card.
    public class Coronation : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return PlayerCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit) {
            // The increment is worked out from the current base armor so the result lands on 1.
            // Base 3 gives -2 and base 0 gives +1. The amount is fixed at this point and does not
            // follow later changes.
            Add(new IncBaseAc(unit, 1 - unit.BaseAc()));
            Add(new IncAp(unit, 6));
            Add(new IncHp(unit, 6));
            Add(new CoronationOnRemovedRule(unit, Card()));
            return new List<Effect>();
        }

        private class CoronationOnRemovedRule : UnitDestroyedRule {
            // The card that owns the enchantment.
            private readonly Card sourceCard;

            public CoronationOnRemovedRule(Unit unit, Card sourceCard)
                : base(unit) {
                this.sourceCard = sourceCard;
            }

            protected override List<Effect> Eval(RemoveUnit trigger) {
                var effects = new List<Effect>();
                foreach (Idol idol in Unit().Player().Board.Idols) {
                    // Idols already destroyed are skipped, so Kill is only called on standing
                    // ones.
                    if (!idol.IsDestroyed()) {
                        effects.AddRange(idol.Kill(sourceCard));
                    }
                }
                return effects;
            }
        }
    }
}
