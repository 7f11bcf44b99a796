using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	/// <summary>
	/// Adds 6 energy to the caster's available pool and draws a card if energy is then 11 or more;
	/// e.g. 5 before gives 11 and draws, 4 gives 10 and does not.
	/// </summary>
	public class PowerTrip : UntargetedSpell
	{
        protected override List<Effect> Eval()
		{
			Player().Available.Inc(ResourceType.ENERGY, 6);
			List<Effect> effects = new List<Effect>();
			if (Player().Available.Get(ResourceType.ENERGY) >= 11)
			{
				return Player().DrawCards(1);
			}
			return effects;
		}
	}
}
