/*
 * Base for single-tile spells that can target only the player's own units; the first tile from the
 * selection data goes to the subclass's Eval(Tile).
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public abstract class FriendUnitSpell : SpellRule
    {
        protected abstract List<Effect> Eval(Tile target);

        protected override SelectableTiles SelectableTilesRaw()
        {
            return PlayerUnitsSel();
        }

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
