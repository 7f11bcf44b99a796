/*
 * Lowers Ac by 2 on each of the caster's units and returns the combined effects of every ModifyAc
 * call.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Rallying : UntargetedSpell
    {
        protected override List<Effect> Eval()
        {
            List<Effect> effects = new List<Effect>();
            foreach (Unit unit in Player().Units())
            {
                effects.AddRange(unit.ModifyAc(-2));
            }
            return effects;
        }
    }
}
