/*
 * Deals 2 magical damage to a random subset of opponent units, as many as the caster's energy
 * surge allows, capped at the number of units.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class SurgeDischarge : UntargetedSpell
	{
		private const int STRENGTH = 2;
		protected override List<Effect> Eval()
		{
            List<Unit> allUnits = Opponent().Units();
            // With no opponent units it returns before shuffling or computing the surge.
            if(allUnits.Count == 0) {
                return new List<Effect>();
            }
			
            // A copy is shuffled rather than the list from Units(); e.g. surge 2 with 5 units hits
            // the first two of the shuffled order.
            List<Unit> shuffled = new List<Unit>(allUnits);
			RandomUtil.Shuffle(shuffled);
			// Capping at shuffled.Count keeps the loop index inside the list.
			int surge = Surge.Of(Player(), ResourceType.ENERGY, shuffled.Count);
            List<Effect> effects = new List<Effect>();
			for (int i = 0; i < surge; i++)
			{
                effects.AddRange(shuffled[i].Damage(AttackType.UNDEFINED, DamageType.MAGICAL, STRENGTH, Card()));
			}
            return effects;
		}
	}
}
