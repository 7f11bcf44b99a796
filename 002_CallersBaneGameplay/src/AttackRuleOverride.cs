using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment that overrides a unit's attack rule with another rule.  Note
    // that this behaves a bit unusually because the unit will still have the original rule in the
    // attack phase, but only the overrider will actually do enything.  If the original rule provides
    // other notifications (like beforeAttacking or afterAttack), it will work separately from the
    // overrider.
    public abstract class AttackRuleOverride : EnchantmentRule {
        private readonly AttackRule overrider;
        private readonly SelectableFilter filter;

        public AttackRuleOverride(AttackRule overrider) {
            this.overrider = overrider;
            filter = new SelectableFilter(overrider);
        }

        /// <summary>
        /// Only creatures that have an attack rule and pass the filter may be targeted.
        /// </summary>
        protected override SelectableTiles SelectableTilesRaw() {
            return new SelectableTiles(
                Game.UnitFilter().Creatures().AttackRule().Custom(filter.Include).Tiles());
        }

        protected override List<Effect> Enchant(Unit unit) {
            // On a unit that cannot be overridden, the enchantment is still applied but adds no
            // rule.
            if (overrider.CanOverride(unit)) {
                overrider.Init(unit);
                Add(overrider);
            }
            return new List<Effect>();
        }

        /// <summary>
        /// A unit qualifies if it already has an attack-phase rule of the overrider's exact type,
        /// or a rule the overrider can override.
        /// </summary>
        private class SelectableFilter {
            private readonly AttackRule rule;

            public SelectableFilter(AttackRule overrider) {
                this.rule = overrider;
            }

            public bool Include(Unit unit) {
                foreach (PhaseRule r in unit.PhaseRules(Phase.ATTACK)) {
                    if (r.GetType() == rule.GetType()) {
                        return true;
                    }
                    // This cast assumes every attack-phase rule is an AttackPhaseRule; any other
                    // type would throw here.
                    if (rule.CanOverride((AttackPhaseRule) r)) {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
