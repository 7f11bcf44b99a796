using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for a boss unit.  Buffs the unit's AP and HP, optionally
    // gives it Ward, and shows a descriptive tab.
    public class Boss : EnchantmentRule {
        // Amount to increase the unit's AP.
        private readonly int apBuff;

        // Amount to increase the unit's HP.
        private readonly int hpBuff;

        // The unit will have Ward and be Unslayable if this is false.
        private readonly bool isSelectable;

        private EnchantmentInfo enchantmentInfo;

        private string desc;

        public Boss(int apBuff, int hpBuff, bool isSelectable) {
            this.apBuff = apBuff;
            this.hpBuff = hpBuff;
            this.isSelectable = isSelectable;

            // Builds one description line per part that is present, joined with newlines. With ap
            // 2, hp 0 and not selectable, it gives the AP line followed by "Ward, Unslayable".
            desc = "";
            if (apBuff != 0) {
                desc = new DescBuilder().SignedAmount(apBuff).Replace("${AMOUNT} ${AP}");
            }
            if (hpBuff != 0) {
                if (desc.Length != 0) {
                    desc += "\n";
                }
                desc += new DescBuilder().SignedAmount(hpBuff).Replace("${AMOUNT} ${HP}");
            }
            if (!isSelectable) {
                if (desc.Length != 0) {
                    desc += "\n";
                }
                desc += "Ward, Unslayable";
            }
        }

        protected override List<Effect> Enchant(Unit unit) {
            // Negative buffs are listed in the text but never applied, because only positive
            // amounts are added.
            if (apBuff > 0) {
                StartbuffUnit(new ApEnch(apBuff), unit);
            }
            if (hpBuff > 0) {
                StartbuffUnit(new HpEnch(hpBuff), unit);
            }
            if (!isSelectable) {
                // The ward must be initialized with the game and unit before it is added, since it
                // is constructed outside the enchantment flow.
                WardUnit ward = new WardUnit();
                ward.Init(unit.Game, unit);
                Add(ward);
            }
            // Info is null until the enchantment is applied.
            enchantmentInfo = new EnchantmentInfo("Boss",
                    desc, GetEnchantmentType());
            return new List<Effect>();
        }

        public override bool ShowEnchantmentTab() {
            return true;
        }

        public override EnchantmentInfo GetEnchantmentInfo() {
            return enchantmentInfo;
        }
    }
}
