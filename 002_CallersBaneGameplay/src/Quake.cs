/*
 * Deals 2 magical damage to every creature and 3 to every structure on the board. It also raises
 * this card's cost for the caster through IncreasingCost2Dummy.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Quake : UntargetedSpell
	{
		internal const int STRENGTH_CREATURES = 2;

		internal const int STRENGTH_STRUCTURES = 3;

        protected override List<Effect> Eval()
		{
			// The cost increase happens first, whether or not any unit is hit.
			IncreasingCost2Dummy.Increase(Card(), Player());
			List<Effect> effects = new List<Effect>();
			foreach (Unit unit in Game.UnitFilter().Creatures())
			{
                effects.AddRange(unit.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, STRENGTH_CREATURES, Card()));
			}
			// Structures are damaged in a second pass, after all creatures.
			foreach (Unit unit2 in Game.UnitFilter().Structures())
			{
                effects.AddRange(unit2.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, STRENGTH_STRUCTURES, Card()));
			}
			return effects;
		}
	}
}
