using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the concentrateFire card.
    public class ConcentrateFire : UntilPostAttackEnchantment {
        protected override SelectableTiles SelectableTilesRaw() {
            return new SelectableTiles(Game.UnitFilter().DistanceAttack().Tiles());
        }

        /// <summary>
        /// Only the first distance attack rule is added; the enchantment removes it after the
        /// attack.
        /// </summary>
        protected override List<Effect> Enchant(Unit unit) {
            // Find the unit's distance attack rule and grab it.
            foreach (PhaseRule rule in unit.PhaseRules(Phase.ATTACK)) {
                if (rule is IDistanceAttackRule) {
                    Add(rule);
                    break;
                }
            }
            return new List<Effect>();
        }
    }
}
