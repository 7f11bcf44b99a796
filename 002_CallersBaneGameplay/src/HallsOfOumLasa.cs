/*
 * Lasts 4 rounds. At each turn begin, it queues a Sift of 3 for the owner that uses
 * FromGraveyardRandomly, ToHand and ToGraveyardRandomly.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class HallsOfOumLasa : PersistentRule
    {
        public HallsOfOumLasa() : base(4)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new HallsOfOumLasaPhaseRule(Player()));
            return new List<Effect>();
        }

        private class HallsOfOumLasaPhaseRule : TurnBeginPhaseRule
        {
            private readonly Player player;

            public HallsOfOumLasaPhaseRule(Player player)
            {
                this.player = player;
            }

            public override List<Effect> Eval()
            {
                // The Sift is added through SiftRule.AddRuleToGame instead of being returned, so
                // the list stays empty.
                SiftRule.AddRuleToGame(new Sift(player, 3, new FromGraveyardRandomly(), new ToHand(), new ToGraveyardRandomly()));
                return new List<Effect>();
            }
        }
    }
}
