/*
 * Persistent spell that, while its rounds last, draws the player one card whenever one of their
 * own units is destroyed during the opponent's turn; each such draw also shortens the remaining
 * rounds by one.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class AncestralPact : PersistentRule
    {
        public AncestralPact(int amount) : base(amount)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new AncestralPactRule(Player(), GetRemovalRule()));
            return new List<Effect>();
        }

        private class AncestralPactRule : UnitDestroyedRule
        {
            private readonly RemoveAfterRounds removeRule;
            private readonly Player player;

            public AncestralPactRule(Player player, RemoveAfterRounds removeRule)
            {
                this.player = player;
                this.removeRule = removeRule;
                Init(player.Game);
            }

            public override bool IsTrigger(RemoveUnit e)
            {
                // A passive player equal to the owner means the opponent is acting; with 2 rounds
                // left, two destructions draw two cards and bring the count to 0, which removes
                // the pact from the player.
                return removeRule.GetRoundsLeft() > 0 && e.RemovalType == RemovalType.DESTROY &&
                       Game.PassivePlayer.Equals(player) && e.Unit.Player().Equals(player);
            }

            protected override List<Effect> Eval(RemoveUnit trigger)
            {
                removeRule.ModifyAc(-1);
                return player.DrawCards(1);
            }
        }
    }
}
