/*
 * Removes one random persistent rule from the opponent, if they have any, then draws the caster's
 * next Lingering card.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class RattleHymn : UntargetedSpell
	{
        protected override List<Effect> Eval()
		{
            int size = Opponent().Rules().Count;
            // When the opponent has no rules, RandomUtil.Rnd is not called and only the draw
            // happens.
            if (size > 0)
            {
                Opponent().RemoveRule(Opponent().Rules()[RandomUtil.Rnd(size)]);
            }

            CardUtil.DrawNextOf(Player(), CardUtil.SubTypePredicate(SubType.Lingering));
            return new List<Effect>();
		}
	}
}
