/*
 * Clears the persistent rules of every player, then raises the caster's energy output by 1.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class StoneEnigma : UntargetedSpell
	{
        protected override List<Effect> Eval()
		{
			foreach (Player player in Game.Players())
			{
				player.RemoveRules();
			}
			Player().Output.Inc(ResourceType.ENERGY, 1);
			return new List<Effect>();
		}
	}
}
