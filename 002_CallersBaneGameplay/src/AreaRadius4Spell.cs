/*
 * Base for area spells that may be cast on any tile; the chosen tile is expanded to its radius-4
 * area and the whole set goes to the subclass, with no TargetTiles effect added here.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public abstract class AreaRadius4Spell : SpellRule
    {
        protected abstract List<Effect> Eval(TileSet targets);

        protected override SelectableTiles SelectableTilesRaw()
        {
            return new SelectableTiles(Game.AllTiles());
        }

        protected sealed override List<Effect> Eval(DataMap data)
        {
            Tile tile = data.Tile1(Game);
            return Eval(AreaUtil.Radius4(tile));
        }

        public override TargetArea GetTargetArea()
        {
            return TargetArea.RADIUS_4;
        }
    }
}
