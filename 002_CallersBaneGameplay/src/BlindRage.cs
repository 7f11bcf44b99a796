/*
 * Spell on a creature that deals magical damage equal to its AC to every unit adjacent to it, then
 * raises its AC by one.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class BlindRage : AnyUnitSpell
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }

        protected override List<Effect> Eval(Tile t)
        {
            var eval = new List<Effect>();
            Unit unit = t.Unit;
            foreach (Tile tile in t.Adjacent())
            {
                if (!tile.IsEmpty)
                {
                    // Ac() is read before ModifyAc below, so a creature with AC 2 deals 2 damage
                    // and then goes to AC 3.
                    eval.AddRange(tile.Unit.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, unit.Ac(), Card()));
                }
            }

            eval.AddRange(unit.ModifyAc(1));
            return eval;
        }
    }
}
