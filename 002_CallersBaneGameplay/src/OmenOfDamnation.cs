/*
 * Lasts 4 rounds. Each creature the opponent brings onto the board deals 1 damage to a random
 * living idol of that opponent, credited to this card. The opponent is captured when Eval runs and
 * kept in the rule.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class OmenOfDamnation : PersistentRule
    {
        public OmenOfDamnation() : base(4)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new OmenOfDamnationRule(Opponent(), Card()));
            return new List<Effect>();
        }

        private class OmenOfDamnationRule : AnyUnitEnterBoardRule
        {
            private readonly Player targetPlayer;
            private readonly Card card;

            public OmenOfDamnationRule(Player targetPlayer, Card card)
            {
                this.targetPlayer = targetPlayer;
                this.card = card;
            }

            public override bool IsTrigger(SummonUnit e)
            {
                return targetPlayer == e.Unit.Player() && e.Unit.Card.IsCreature();
            }

            public override List<Effect> OnEnter(SummonUnit e)
            {
                var idol = IdolUtil.GetRandomLivingIdolFor(targetPlayer);
                // If the opponent has no living idol left, the trigger returns no effects.
                if (idol == null)
                {
                    return new List<Effect>();
                }

                return idol.Damage(1, card);
            }
        }
    }
}
