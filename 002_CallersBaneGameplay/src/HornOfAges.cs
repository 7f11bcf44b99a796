/*
 * An enchantment that lowers a unit's Move usage cap while it lasts. Enchant lowers the cap when
 * the enchantment is applied, and OnRemove raises it by the same amount, so the unit's cap returns
 * to where it was.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public static class HornOfAges
    {
        /// <summary>
        /// Lowers the unit's Move by the amount until the end of its owner's turn.
        /// </summary>
        public class DecMaxMoveUntilEndOfTurn : UntilEndOfTurnEnchantment
        {
            private readonly string name;
            private readonly int amount;

            public DecMaxMoveUntilEndOfTurn(string name, int amount) : base(EvaluateTurn.ACTIVE)
            {
                this.name = name;
                this.amount = amount;
            }

            protected override List<Effect> Enchant(Unit unit)
            {
                // The change is made directly on the move ability, so no effects are returned.
                unit.MoveAbility().DecMaxUsages(amount);
                return new List<Effect>();
            }

            public override void OnRemove()
            {
                // Gives back exactly what Enchant took.
                Unit().MoveAbility().IncMaxUsages(amount);
                base.OnRemove();
            }

            public override EnchantmentInfo GetEnchantmentInfo()
            {
                // The text shows the amount given at construction, so an amount of 1 reads
                // "decreased by 1".
                return new EnchantmentInfo(name, "This unit's Move is decreased by " + amount + " until end of turn.", GetEnchantmentType());
            }
        }
    }
}
