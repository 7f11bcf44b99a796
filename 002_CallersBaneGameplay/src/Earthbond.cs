/*
 * Enchantment for the player's units that adds 2 health and a NotMovableByOpponent rule. It
 * reports the same amount to the description.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Earthbond : EnchantmentRule
    {
        /// <summary>
        /// A single constant feeds both the health modifier and the description, so the two always
        /// match.
        /// </summary>
        const int amount = 2;

        protected override SelectableTiles SelectableTilesRaw()
        {
            return PlayerUnitsSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new IncHp(unit, amount));
            Add(new NotMovableByOpponent(unit));
            return new List<Effect>();
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            base.SetDescArgs(descBuilder);
            descBuilder.Amount(amount);
        }
    }
}
