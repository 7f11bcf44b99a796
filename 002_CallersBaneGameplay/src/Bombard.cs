/*
 * Radius-7 area spell that lowers by 2 the AC of every unit in the area that passes the
 * DistanceAttack filter.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Bombard : AreaRadius7Spell
    {
        protected override List<Effect> Eval(TileSet targetTiles)
        {
            var eval = new List<Effect>();
            foreach (Unit unit in targetTiles.UnitFilter().DistanceAttack())
            {
                eval.AddRange(unit.ModifyAc(-2));
            }

            return eval;
        }
    }
}
