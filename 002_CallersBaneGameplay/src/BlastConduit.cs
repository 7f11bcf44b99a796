/*
 * Spell that sacrifices one of the player's structures and damages the opponent's idol in the same
 * row by 4 minus the number of opposing units in that row.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class BlastConduit : AnyUnitSpell
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return PlayerStructuresSel();
        }

        protected override List<Effect> Eval(Tile t)
        {
            // Example: two opposing units in row 1 deal 2 damage to the idol of row 1.
            int dmg = 4 - Opponent().Board.TilesForRow(t).UnitFilter().Count();
            var eval = new List<Effect>();
            eval.AddRange(t.Unit.Kill(Card()));
            eval.AddRange(Opponent().Board.Idols[t.Position.Row].Damage(dmg, Card()));
            return eval;
        }
    }
}
