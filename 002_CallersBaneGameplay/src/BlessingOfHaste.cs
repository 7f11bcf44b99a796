/*
 * Spell on any unit's tile that lowers that unit's AC by one.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class BlessingOfHaste : AnyUnitSpell
    {
        protected override List<Effect> Eval(Tile t)
        {
            return t.Unit.ModifyAc(-1);
        }
    }
}
