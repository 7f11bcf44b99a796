/*
 * Base for spell rules: Evaluate forwards straight to the subclass's Eval, spells count as active
 * unless a subclass says otherwise, and the animation type defaults to DEFAULT.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public abstract class SpellRule : SelectableTileRule
    {
        protected abstract List<Effect> Eval(DataMap data);

        public virtual bool IsActive()
        {
            return true;
        }

        protected override List<Effect> Evaluate(DataMap data)
        {
            return Eval(data);
        }

        protected virtual AnimationType GetAnimationType()
        {
            return AnimationType.DEFAULT;
        }
    }
}
