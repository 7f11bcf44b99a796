/*
 * Spell on any unit's tile that gives the unit an IncApUntilNextAttack buff of -10000.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Atrophy : AnyUnitSpell
    {
        protected override List<Effect> Eval(Tile t)
        {
            return EnchantmentRule.BuffUnit(new IncApUntilNextAttack(-10000), t.Unit, Card());
        }
    }
}
