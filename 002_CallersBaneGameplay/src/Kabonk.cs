/*
 * Draws one card for the caster, then deals 1 magical damage to the chosen unit, so the draw
 * effects come first in the returned list.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Kabonk : AnyUnitSpell
    {
        protected override List<Effect> Eval(Tile t)
        {
            Unit target = t.Unit;
            List<Effect> effects = Player().DrawCards(1);
            effects.AddRange(target.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, 1, Card()));
            return effects;
		}
	}
}
