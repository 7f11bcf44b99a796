/*
 * Deals STRENGTH (2) magical damage to any chosen unit and returns the damage effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Spark : AnyUnitSpell
	{
		public const int STRENGTH = 2;

        protected override List<Effect> Eval(Tile t)
		{
			return t.Unit.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, Spark.STRENGTH, Card());
		}
	}
}
