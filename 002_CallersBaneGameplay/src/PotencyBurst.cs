/*
 * Deals magical damage to any unit equal to the caster's energy surge.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class PotencyBurst : AnyUnitSpell
    {
        protected override List<Effect> Eval(Tile t)
		{
			// int.MaxValue as the cap leaves the surge amount unbounded.
			int reduction = Surge.Of(Player(), ResourceType.ENERGY, int.MaxValue);
            Unit target = t.Unit;
			return target.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, reduction, Card());
		}
	}
}
