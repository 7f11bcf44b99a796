/*
 * Draws the caster's next structure card; the draw is applied directly, so no effects are
 * returned.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Summons : UntargetedSpell
    {
        protected override List<Effect> Eval()
        {
            CardUtil.DrawNextStructure(Player());
            return new List<Effect>();
        }
    }
}
