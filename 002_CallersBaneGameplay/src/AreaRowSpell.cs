/*
 * Base for row spells: only tiles on the opponent's board can be chosen, and the chosen tile's
 * whole row on that board is passed to the subclass.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public abstract class AreaRowSpell : SpellRule
    {
        protected abstract List<Effect> Eval(TileSet targets);

        protected override SelectableTiles SelectableTilesRaw()
        {
            return new SelectableTiles(Opponent().Board.Tiles());
        }

        protected sealed override List<Effect> Eval(DataMap data)
        {
            Tile tile = data.Tile1(Game);
            return Eval(tile.Board.TilesForRow(tile));
        }

        public override TargetArea GetTargetArea()
        {
            return TargetArea.ROW_SIDE;
        }
    }
}
