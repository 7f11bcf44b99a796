/*
 * Spell that destroys the chosen unit and also the unit at the same position on the opposing
 * board, if one is there.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class BitterEnd : AnyUnitSpell
    {
        protected override List<Effect> Eval(Tile t)
        {
            var eval = new List<Effect>();
            // The mirrored tile is found before the kill, while t.Unit is still there to name its
            // opponent.
            Tile otherT = GameUtil.OpponentFor(t.Unit).Board.TileFor(t.Position);
            eval.AddRange(t.KillUnit(Card()));
            if (otherT.Unit != null)
            {
                eval.AddRange(otherT.KillUnit(Card()));
            }

            return eval;
        }
    }
}
