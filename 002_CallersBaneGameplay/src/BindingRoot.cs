/*
 * Can target any unit. It lowers the move ability's maximum uses by 2, and OnRemove gives back
 * exactly 2, so both numbers must be changed together.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the bindingRoot card.
    public class BindingRoot : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllUnitsSel();
        }

        protected override List<Effect> Enchant(Unit unit) {
            unit.MoveAbility().DecMaxUsages(2);
            return new List<Effect>();
        }

        public override void OnRemove() {
            Unit().MoveAbility().IncMaxUsages(2);
            base.OnRemove();
        }
    }
}
