/*
 * While the rule is active, when one of the owner's Soldier units is destroyed, Choice picks a
 * creature adjacent to the Soldier's tile. That creature gets extra Ap equal to the Soldier's Ap
 * until its next attack, credited to this card. If no adjacent creature exists, nothing happens.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class JustConviction : PersistentRule
    {
        public JustConviction(int rounds) : base(rounds)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new JustConvictionRule(Player(), Card()));
            return new List<Effect>();
        }

        private class JustConvictionRule : AnyUnitDestroyedRule
        {
            private readonly Player player;
            private readonly Card sourceCard;

            public JustConvictionRule(Player player, Card sourceCard)
            {
                this.player = player;
                this.sourceCard = sourceCard;
                // Init is given the game and a null unit.
                Init(player.Game, null);
            }

            public override bool IsTrigger(RemoveUnit e)
            {
                return base.IsTrigger(e) && e.Unit.Player().Equals(player) && e.Unit.IsSubType(SubType.Soldier);
            }

            protected override List<Effect> Eval(RemoveUnit trigger)
            {
                var unit = trigger.Unit;
                var effects = new List<Effect>();
                var creature = unit.Tile().Adjacent().UnitFilter().Creatures().Choice();
                if (creature != null)
                {
                    // Reads the destroyed Soldier's Ap when the rule evaluates. For example, a
                    // Soldier at 3 Ap gives +3.
                    effects.AddRange(EnchantmentRule.BuffUnit(new IncApUntilNextAttack(unit.Ap()), creature, sourceCard));
                }

                return effects;
            }
        }
    }
}
