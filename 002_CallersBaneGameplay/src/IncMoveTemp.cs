/*
 * Temporary enchantment for the player's creatures that raises the unit's move usage limit by 1
 * and lowers it again on removal. The name, which defaults to "Move", and the amount appear in the
 * enchantment info and the description.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class IncMoveTemp : UntilEndOfTurnEnchantment
    {
        private readonly int amount;
        private readonly string name;

        public IncMoveTemp(int amount) : this("Move", amount) { }

		public IncMoveTemp(string name, int amount)
        {
            this.amount = amount;
            this.name = name;
        }
		
        protected override SelectableTiles SelectableTilesRaw()
        {
            return PlayerCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            unit.MoveAbility().IncMaxUsages(1);
            return new List<Effect>();
        }
		
        public override void OnRemove()
        {
            // Must mirror the IncMaxUsages call in Enchant so the limit returns to its earlier
            // value.
            Unit().MoveAbility().DecMaxUsages(1);
			base.OnRemove();
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(amount);
            base.SetDescArgs(descBuilder);
        }

        public override EnchantmentInfo GetEnchantmentInfo()
        {
            // Example: amount 1 gives "This unit's Move is increased by 1 until end of turn."
            return new EnchantmentInfo(name, "This unit's Move is increased by " + amount.ToString() + " until end of turn.", GetEnchantmentType());
        }
    }
}
