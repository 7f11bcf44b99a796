/*
 * While the rule is active, the owner's units get +2 Ap whenever the creatures of the unit's
 * player have more than one card color. Otherwise Ap is unchanged.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class HuntersPact : PersistentRule
    {
        public HuntersPact(int rounds) : base(rounds)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new Modifier(new Side().Init(Player()), ModifierTypes.OnlyAp, new HuntersPactModifier()));
            return new List<Effect>();
        }

        private class HuntersPactModifier : ModifierAction
        {
            public HuntersPactModifier()
            {
            }

            public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
            {
                // The color check runs on every Ap modification, so the bonus follows the current
                // set of creatures.
                if (IsMultipleFactions(other.Player().UnitFilter().Creatures().Units()))
                {
                    return val + 2;
                }

                return val;
            }

            /// <summary>
            /// Compares every card color with the first unit's and returns true at the first
            /// mismatch. Zero or one creature never counts as multiple. Example: two creatures of
            /// one color and one of another give true.
            /// </summary>
            private static bool IsMultipleFactions(List<Unit> units)
            {
                if (units.Count <= 1)
                {
                    return false;
                }

                var color = units[0].Card.Color();
                foreach (var unit in units)
                {
                    if (color != unit.Card.Color())
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
