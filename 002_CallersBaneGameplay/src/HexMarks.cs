/*
 * Enchantment for any creature that adds an IncIdolDamage rule with amount 3 and reports 3 to the
 * description.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class HexMarks : EnchantmentRule
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new IncIdolDamage(unit, 3));
            return new List<Effect>();
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            // This literal must stay in step with the 3 used in Enchant, or the text will not
            // match the effect.
            descBuilder.Amount(3);
            base.SetDescArgs(descBuilder);
        }
    }
}
