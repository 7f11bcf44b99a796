/*
 * Spell that applies Curse(1) as a buff to every unit on the target's board that passes the
 * SubType filter built from the target's subtypes.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class BloodlineTaint : AnyUnitSpell
    {
        protected override List<Effect> Eval(Tile t)
        {
            var eval = new List<Effect>();
            foreach (Unit unit in t.Board.Tiles().UnitFilter().SubType(t.Unit.SubTypes()))
            {
                eval.AddRange(EnchantmentRule.BuffUnit(new Curse(1), unit, Card()));
            }

            return eval;
        }
    }
}
