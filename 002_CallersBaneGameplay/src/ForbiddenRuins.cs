/*
 * Lasts 5 rounds. Whenever an idol takes positive non-combat damage, that same idol takes a
 * further fixed amount of damage credited to this card. The amount is also passed to the
 * description builder. Damage whose source card has the same type as this card is ignored, so the
 * extra damage this rule deals does not trigger it again.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class ForbiddenRuins : PersistentRule
    {
        private readonly int amount;

        public ForbiddenRuins(int amount) : base(5)
        {
            this.amount = amount;
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(amount);
            base.SetDescArgs(descBuilder);
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new ForbiddenRuinsRule(Game, Card(), amount));
            return new List<Effect>();
        }

        private class ForbiddenRuinsRule : DealIdolDamageRule
        {
            private readonly Card card;
            private int amount;

            public ForbiddenRuinsRule(Game game, Card card, int amount)
            {
                Game = game;
                this.card = card;
                this.amount = amount;
            }

            public override bool IsTrigger(DamageIdol e)
            {
                if (e.SourceCard != null && e.SourceCard.IsSameType(card))
                {
                    return false;
                }

                return e.Amount > 0 && !DamageUtil.IsCombatDamage(Game, e.DamageType);
            }

            public override List<Effect> Eval(DamageIdol di)
            {
                // Looks the idol up again from the game, using the event's Idol value, before
                // damaging it.
                return IdolUtil.GetIdol(Game, di.Idol).Damage(amount, card);
            }
        }
    }
}
