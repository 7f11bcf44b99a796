/*
 * Evaluates each Pillage event rule on the caster's units directly, passing a null DamageIdol
 * instead of a real trigger event.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Raid : UntargetedSpell
    {
        protected override List<Effect> Eval()
        {
            List<Effect> effects = new List<Effect>();
            foreach (Unit unit in Player().Units())
            {
                // Units without a Pillage rule add nothing; a unit with several adds effects for
                // each of them in rule order.
                foreach (EventRule rule in unit.EventRules())
                {
                    if (rule is Pillage)
                    {
                        DamageIdol idol = null;
                        effects.AddRange(((Pillage)rule).Eval(idol));
                    }
                }
            }
            return effects;
        }
    }
}
