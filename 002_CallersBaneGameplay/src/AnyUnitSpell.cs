/*
 * Base for spells aimed at a single tile: the first tile in the selection data is resolved against
 * the game and handed to the subclass's Eval(Tile).
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public abstract class AnyUnitSpell : SpellRule
    {
        protected abstract List<Effect> Eval(Tile target);

        protected sealed override List<Effect> Eval(DataMap data)
        {
            return Eval(data.Tile1(Game));
        }

        public sealed override TargetArea GetTargetArea()
        {
            return TargetArea.TILE;
        }
    }
}
