/*
 * Enchantment built with attack and health amounts that attaches DominionIncAp and DominionIncHp
 * modifiers and passes the same amounts to the card description.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class DominionIncApHp : EnchantmentRule
    {
        private readonly int ap;
        private readonly int hp;

        public DominionIncApHp(int ap, int hp)
        {
            this.ap = ap;
            this.hp = hp;
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new DominionIncAp(unit, ap));
            Add(new DominionIncHp(unit, hp));
            return new List<Effect>();
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            // Slots "0" and "1" receive the signed form of ap and hp before the base fills in its
            // own arguments.
            descBuilder.Set("0", DescBuilder.Signed(ap));
            descBuilder.Set("1", DescBuilder.Signed(hp));
            base.SetDescArgs(descBuilder);
        }
    }
}
