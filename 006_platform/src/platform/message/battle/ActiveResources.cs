/*
 * Answers a request with the resource types the sender's deck spends. Handle finds the sender's
 * player in the game and passes that player's deck to the public constructor. That constructor
 * walks every card's cost and keeps each type that some card costs more than zero of.
 */
using battle;
using CallersBane.Gameplay;
using GameUtil = battle.GameUtil;

namespace platform.message.battle
{
    /// <summary>
    /// The <see cref="ResourceType"/>s the player's current deck uses: each type that
    /// some card of the deck costs more than zero of.
    /// </summary>
    public class ActiveResources : GameMessage
    {
        private System.Collections.Generic.List<ResourceType> types;

        private ActiveResources(System.Collections.Generic.IEnumerable<ResourceType> types)
        {
            this.types = new System.Collections.Generic.List<ResourceType>(types);
        }

        public ActiveResources(Deck deck) : this(ResourceTypesIn(deck))
        {
        }

        private static System.Collections.Generic.List<ResourceType> ResourceTypesIn(Deck deck)
        {
            var seen = new System.Collections.Generic.List<ResourceType>();
            foreach (Card card in deck.GetCards())
            {
                Resources cost = card.Cost();
                foreach (ResourceType type in ResourceTypes.All)
                {
                    // Each type is listed once, at the first card that costs it, in
                    // ResourceTypes.All order within that card. For example, cards costing type B,
                    // then types A and B, give [B, A].
                    if (cost[type] > 0 && !seen.Contains(type))
                        seen.Add(type);
                }
            }
            return seen;
        }

        public override Message Handle()
        {
            return new ActiveResources(GameUtil.PlayerFor(game, sender).deck);
        }
    }
}
