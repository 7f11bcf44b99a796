/*
 * Extends each of the caster's persistent rules by 2 rounds and shortens each of the opponent's by
 * 3. The changes are made directly on the rules, so no effects are returned.
 */
using CallersBane.Gameplay;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class MysticsStorm : UntargetedSpell
    {
        protected override List<Effect> Eval()
        {
            foreach (PersistentRule rule in Player().Rules())
            {
                rule.ModifyRoundsLeft(2);
            }

            foreach (PersistentRule rule in Opponent().Rules())
            {
                rule.ModifyRoundsLeft(-3);
            }
            return new List<Effect>();
        }
    }
}
