/*
 * Spell on one of the player's empty tiles that creates a Bunny token there and lowers by 2 the AC
 * of every other Bunny the player controls.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class BountifulTimes : SpellRule
    {
        private const int AC_DIFF = -2;

        protected override SelectableTiles SelectableTilesRaw()
        {
            return PlayerEmptySel();
        }

        protected override List<Effect> Eval(DataMap data)
        {
            Tile tile = data.Tile1(Game);
            var eval = new List<Effect>();
            eval.AddRange(UnitUtil.CreateToken(Game, Game.Cards.ByName("Bunny"), Card().Owner, tile, null));
            foreach (Unit unit in Player().UnitFilter().CardType(Game.Cards.ByName("Bunny")))
            {
                // The token is created before the loop runs, so this tile check keeps the new
                // Bunny out of the AC change.
                if (!unit.Tile().Equals(tile))
                {
                    eval.AddRange(unit.ModifyAc(AC_DIFF));
                }
            }

            return eval;
        }
    }
}
