/*
 * Base for spells that need no target: no tile is selectable, the selection data is ignored and
 * Eval runs without arguments.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public abstract class UntargetedSpell : SpellRule
    {
        protected abstract List<Effect> Eval();

        protected override SelectableTiles SelectableTilesRaw()
        {
            return new SelectableTiles();
        }

        protected sealed override List<Effect> Eval(DataMap data)
        {
            return Eval();
        }

        public sealed override TargetArea GetTargetArea()
        {
            return TargetArea.UNDEFINED;
        }
    }
}
