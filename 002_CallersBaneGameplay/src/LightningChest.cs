/*
 * Carries energy over between phases. One rule records the owner's available energy in the
 * post-attack phase, and a turn-begin rule adds that recorded value to the pool. The two share
 * state through the store object, so the store is created first and handed to the giver. Example:
 * 2 energy left at post-attack means +2 energy at the next turn begin this rule runs.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class LightningChest : PersistentRule
    {
        public LightningChest(int rounds) : base(rounds)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            var storeRule = new StoreCurrentEnergyAtRoundEnd(Player());
            ruleContainer.Add(storeRule);
            ruleContainer.Add(new GiveCurrentEnergyAtTurnBegin(Player(), storeRule));
            return new List<Effect>();
        }

        private class GiveCurrentEnergyAtTurnBegin : TurnBeginPhaseRule
        {
            private readonly Player player;
            private readonly StoreCurrentEnergyAtRoundEnd store;

            public GiveCurrentEnergyAtTurnBegin(Player player, StoreCurrentEnergyAtRoundEnd store)
            {
                this.player = player;
                this.store = store;
            }

            public override List<Effect> Eval()
            {
                player.Available.Inc(ResourceType.ENERGY, store.Value());
                return new List<Effect>();
            }
        }

        private class StoreCurrentEnergyAtRoundEnd : PhaseRule
        {
            private readonly Player player;
            /// <summary>
            /// Starts at 0, so a turn begin before any post-attack phase has run adds nothing.
            /// </summary>
            private int value;

            public StoreCurrentEnergyAtRoundEnd(Player player)
            {
                this.player = player;
            }

            public override List<Effect> Eval()
            {
                value = player.Available.Get(ResourceType.ENERGY);
                return new List<Effect>();
            }

            public override Phase GetPhase()
            {
                return Phase.POST_ATTACK;
            }

            public int Value()
            {
                return value;
            }
        }
    }
}
