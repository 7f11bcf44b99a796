/*
 * Replenishes the card for its player through ReplenishDummy. It then adds a damage modifier that
 * turns incoming damage into 0, and a rule that removes this enchantment once the unit is damaged.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class Plating : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            ReplenishDummy.Replenish(Card(), Player());
            Add(new PlatingModifier(unit));
            Add(new RemoveEnchantmentOnUnitDamaged(unit, this));
            return new List<Effect>();
        }
        
        public class PlatingModifier : SelfModifier, ILateEvaluation {
            
            public PlatingModifier(Unit unit) : base(unit) {}

            public override HashSet<ModifierType> Types() {
                return ModifierTypes.OnlyDamage;
            }

            public override int Modify(Unit unit, ModifierType type,
                                       ModifierAttributes attr, int val) {
                ((DamageAttr) attr).DamageAmountBeforeAbsorption = val;
                return 0;
            }

        }
    }
}
