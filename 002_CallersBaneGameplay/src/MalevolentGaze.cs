using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class MalevolentGaze : AnyUnitSpell
	{
		/// <summary>
		/// Limits selection to creatures, so structures cannot be chosen.
		/// </summary>
		protected override SelectableTiles SelectableTilesRaw()
		{
			return AllCreaturesSel();
		}

		/// <summary>
		/// Lowers the target's maximum move by 2 until end of turn and applies Curse(2), each as
		/// its own enchantment.
		/// </summary>
		protected override List<Effect> Eval(Tile t)
		{
            List<Effect> effects = new List<Effect>();
            Unit target = t.Unit;
            // This enchantment is keyed by this card's type name.
            var dec = new HornOfAges.DecMaxMoveUntilEndOfTurn(Card().Type.Name, 2);
            effects.AddRange(EnchantmentRule.BuffUnit(dec, target, Card()));
            effects.AddRange(EnchantmentRule.BuffUnit(new Curse(2), target, Card()));
            return effects;
		}
	}
}
