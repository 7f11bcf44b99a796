/*
 * Raises the enchanted unit's count for one subtype by one and builds tab text naming that
 * subtype. The tab is always shown, but the info is only filled in by Enchant, so
 * GetEnchantmentInfo returns null before the enchantment has been applied.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment that gives permanent subtype to a creature.
    public class AddPermanentSubTypeEnchantment : EnchantmentRule {
        private readonly SubType subType;

        private EnchantmentInfo enchantmentInfo;

        public AddPermanentSubTypeEnchantment(SubType subType) {
            this.subType = subType;
        }

        protected override List<Effect> Enchant(Unit unit) {
            enchantmentInfo = new EnchantmentInfo(subType.ToString(),
                    "This unit has the " + subType.ToString() + " subtype.",
                    GetEnchantmentType());
            unit.ModifiableSubTypes().Inc(subType, 1);
            return new List<Effect>();
        }

        public override EnchantmentInfo GetEnchantmentInfo() {
            return enchantmentInfo;
        }

        public override bool ShowEnchantmentTab() {
            return true;
        }
    }
}
