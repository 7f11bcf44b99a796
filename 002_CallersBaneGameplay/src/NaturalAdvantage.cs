/*
 * Raises the caster's growth output by 1 and draws one card. Only the draw contributes effects;
 * the output change is applied directly.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class NaturalAdvantage : UntargetedSpell
	{
        protected override List<Effect> Eval()
		{
            List<Effect> effects = new List<Effect>();
            Player().Output.Inc(ResourceType.GROWTH, 1);
            effects.AddRange(Player().DrawCards(1));
            return effects;
		}
	}
}
