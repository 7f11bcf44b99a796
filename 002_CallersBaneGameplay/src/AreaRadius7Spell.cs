/*
 * Base for area spells cast on any tile, which widen the choice to its radius-7 area.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public abstract class AreaRadius7Spell : SpellRule
    {
        protected abstract List<Effect> Eval(TileSet targets);

        protected override SelectableTiles SelectableTilesRaw()
        {
            return new SelectableTiles(Game.AllTiles());
        }

        protected sealed override List<Effect> Eval(DataMap data)
        {
            TileSet select = AreaUtil.Radius7(data.Tile1(Game));

            // A TargetTiles effect for the whole area, using the subclass's animation type, comes
            // first, so it precedes every effect the subclass returns.
            var eval = new List<Effect>
                       {
                           new TargetTiles(Card(), select, GetTargetArea(), GetAnimationType())
                       };
            eval.AddRange(Eval(select));

            return eval;
        }

        public override TargetArea GetTargetArea()
        {
            return TargetArea.RADIUS_7;
        }
    }
}
