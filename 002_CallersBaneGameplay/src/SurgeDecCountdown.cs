/*
 * When this unit is played, it picks a sample of its owner's other structures whose Ac is above
 * zero and lowers each one's Ac by 2.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class SurgeDecCountdown : ThisUnitPlayedRule
	{
        protected override List<Effect> OnPlayed()
		{
			List<Effect> effects = new List<Effect>();
			// The sample size is the owner's energy surge, uncapped by int.MaxValue; the played
			// unit itself is excluded.
			foreach (Unit unit in Unit().Player().UnitFilter().Structures().AcAboveZero().Exclude(Unit()).Sample(Surge.Of(Unit().Player(), ResourceType.ENERGY, int.MaxValue)))
			{
                effects.AddRange(unit.ModifyAc(-2));
			}
			return effects;
		}
	}
}
