/*
 * While the rule is active, whenever one of the owner's Gravelock units is damaged, each of that
 * player's other Gravelocks is enchanted with +1 Ap until end of turn, credited to this card. The
 * constructor's amount is passed to the base as the rule's duration. The damaged Gravelock itself
 * gets nothing.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class GravelockBurrows : PersistentRule
    {
        public GravelockBurrows(int amount) : base(amount)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new GravelockBurrowsRule(Player(), Card()));
            return new List<Effect>();
        }

        internal class GravelockBurrowsEnchantment : UntilEndOfTurnEnchantment
        {
            /// <summary>
            /// EvaluateTurn.ACTIVE goes to the base. The bonus itself is an IncAp of 1 added on the
            /// enchanted unit.
            /// </summary>
            public GravelockBurrowsEnchantment() : base(EnchantmentRule.EvaluateTurn.ACTIVE)
            {
            }

            protected override List<Effect> Enchant(Unit unit)
            {
                Add(new IncAp(unit, 1));
                return new List<Effect>();
            }
        }

        private class GravelockBurrowsRule : AnyUnitDamagedRule
        {
            private readonly Player player;
            private readonly Card card;

            public GravelockBurrowsRule(Player player, Card card)
            {
                this.player = player;
                this.card = card;
            }

            protected override bool IsTrigger(DamageUnit e)
            {
                return e.TargetUnit.IsSubType(SubType.Gravelock) && e.TargetUnit.Player() == player;
            }

            protected override List<Effect> Eval(DamageUnit trigger)
            {
                var effects = new List<Effect>();
                foreach (var otherGravelock in trigger.TargetUnit.Player().UnitFilter().SubType(SubType.Gravelock))
                {
                    // Compares by reference to skip the unit that actually took the damage.
                    if (trigger.TargetUnit != otherGravelock)
                    {
                        effects.AddRange(EnchantmentRule.BuffUnit(new GravelockBurrowsEnchantment(), otherGravelock, card));
                    }
                }

                return effects;
            }
        }
    }
}
