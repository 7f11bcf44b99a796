/*
 * While the rule is active, Undead units of either side get Resistance 1. A ward built on
 * NotSelectableByOpponent also keeps Undead units from being selected by the opponent, while
 * non-Undead units stay selectable.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class SanctuaryOfTheLost : PersistentRule
    {
        public SanctuaryOfTheLost(int rounds) : base(rounds)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new SanctuaryWardModifier());
            ruleContainer.Add(new Modifier(new SubTypeTarget(SubType.Undead), new Resistance(1)));
            return new List<Effect>();
        }

        private class SanctuaryWardModifier : NotSelectableByOpponent
        {
            public override bool AppliesTo(Unit other)
            {
                return true;
            }

            protected override bool IsSelectable(Unit other, SelectableAttr attr)
            {
                // AppliesTo accepts every unit, so this branch is what limits the ward to Undead.
                if (!other.IsSubType(SubType.Undead))
                {
                    return true;
                }

                return base.IsSelectable(other, attr);
            }
        }
    }
}
