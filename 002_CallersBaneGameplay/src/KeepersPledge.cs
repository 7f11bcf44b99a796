/*
 * While the rule is active, each time a creature enters the board, every other creature with an
 * attack rule on the board of that creature's player gets +1 Ap until end of turn, credited to
 * this card.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class KeepersPledge : PersistentRule
    {
        public KeepersPledge(int rounds) : base(rounds)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new KeepersPledgeRule(Card()));
            return new List<Effect>();
        }

        private class KeepersPledgeRule : AnyUnitEnterBoardRule
        {
            private readonly Card card;

            public KeepersPledgeRule(Card card)
            {
                this.card = card;
            }

            public override bool IsTrigger(SummonUnit e)
            {
                // Only checks that the entering unit is a creature; its player is not checked.
                return e.Unit.Card.IsCreature();
            }

            public override List<Effect> OnEnter(SummonUnit e)
            {
                var effects = new List<Effect>();
                foreach (var unit in e.Unit.Player().Board.UnitFilter().Creatures().Exclude(e.Unit).AttackRule())
                {
                    effects.AddRange(EnchantmentRule.BuffUnit(new IncApUntilEndOfTurnEnchantment(1), unit, card));
                }

                return effects;
            }
        }
    }
}
