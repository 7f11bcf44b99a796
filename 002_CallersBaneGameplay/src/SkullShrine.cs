/*
 * Lasts 4 rounds. At each turn begin, the owner gains 2 energy in the available pool; the player
 * is captured when Eval runs.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class SkullShrine : PersistentRule
    {
        public SkullShrine() : base(4)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new SkullShrineRule(Player()));
            return new List<Effect>();
        }

        private class SkullShrineRule : TurnBeginPhaseRule
        {
            private readonly Player player;

            public SkullShrineRule(Player player)
            {
                this.player = player;
            }

            public override List<Effect> Eval()
            {
                // The energy is added as a side effect, so no effect entries are reported.
                player.Available.Inc(ResourceType.ENERGY, 2);
                return new List<Effect>();
            }
        }
    }
}
