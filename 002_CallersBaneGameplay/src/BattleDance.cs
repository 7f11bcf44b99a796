using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Spell that lowers by one the AC of every creature in the connected group that contains the
    /// chosen creature.
    /// </summary>
    public class BattleDance : SequentialSpellRule
    {
        protected override List<Effect> Eval(TileSet targetTiles)
        {
            var eval = new List<Effect>();
            foreach (Tile tile in targetTiles)
            {
                eval.AddRange(tile.Unit.ModifyAc(-1));
            }

            return eval;
        }

        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }

        /// <summary>
        /// With the creature check, non-creature units neither join the group nor carry the flood
        /// fill on to units beyond them.
        /// </summary>
        protected override bool Include(Tile tile)
        {
            return base.Include(tile) && tile.Unit.Card.IsCreature();
        }
    }
}
