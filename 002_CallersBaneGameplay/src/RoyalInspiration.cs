/*
 * Draws the caster's next Knight card. If Dominion holds for the caster, it also draws their next
 * Soldier card.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class RoyalInspiration : UntargetedSpell
    {
        /// <summary>
        /// Both predicates are built once and shared by every cast.
        /// </summary>
        private static readonly CardUtil.ICardPredicate predicate = CardUtil.SubTypePredicate(SubType.Knight);

        private static readonly CardUtil.ICardPredicate dominionPredicate = CardUtil.SubTypePredicate(SubType.Soldier);

        protected override List<Effect> Eval()
        {
            CardUtil.DrawNextOf(Player(), predicate);
            if (Dominion.IsDominion(Player()))
            {
                CardUtil.DrawNextOf(Player(), dominionPredicate);
            }
            return new List<Effect>();
        }
    }
}
