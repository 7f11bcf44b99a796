/*
 * For a card type and faction, finds the public, released, non-legend cards of the same kind that
 * are one step stronger, and caches each answer per card and faction. A step is either one more
 * total cost at equal or higher rarity, or the same cost at the next rarity up. The one-argument
 * Of uses the card's own color as the faction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Gameplay;

namespace CallersBane.Server.Campaign
{
    public sealed class StrongerKin
    {
        private readonly ConcurrentDictionary<(int CardTypeId, ResourceType Faction), IReadOnlyList<CardType>> kin =
            new ConcurrentDictionary<(int CardTypeId, ResourceType Faction), IReadOnlyList<CardType>>();

        private readonly CardDatabase cards;

        public StrongerKin(CardDatabase cards)
        {
            this.cards = cards ?? throw new ArgumentNullException(nameof(cards));
        }

        public IReadOnlyList<CardType> Of(int cardTypeId)
        {
            var color = cards.Find(cardTypeId)?.Color();
            // A card that is not found, or has no color, gives an empty list.
            return color is ResourceType color2 ? Of(cardTypeId, color2) : Array.Empty<CardType>();
        }

        public IReadOnlyList<CardType> Of(int cardTypeId, ResourceType faction)
        {
            // Under contention GetOrAdd may run the factory more than once, but it keeps one
            // result per key, and unknown ids are cached as empty too.
            return kin.GetOrAdd((cardTypeId, faction), key =>
            {
                var from = cards.Find(key.CardTypeId);
                return from == null ? Array.Empty<CardType>() : Find(from, key.Faction);
            });
        }

        private IReadOnlyList<CardType> Find(CardType from, ResourceType faction)
        {
            // Colorless cards and legends have no stronger kin.
            if (from.Color() is null || OfferBuilder.IsLegend(from)) return Array.Empty<CardType>();
            var cost = Cost(from);
            return cards.All
                .Where(t => t.Public && !t.IsInDevelopment && t.Id != from.Id && t.Color() == faction && t.Kind == from.Kind && !OfferBuilder.IsLegend(t))
                .Where(t => (Cost(t) == cost + 1 && t.Rarity >= from.Rarity) || (Cost(t) == cost && t.Rarity == from.Rarity + 1))
                .OrderBy(t => t.Id).ToArray();
        }

        /// <summary>
        /// Total cost is the sum of the four resource costs.
        /// </summary>
        private static int Cost(CardType t) => t.CostDecay + t.CostOrder + t.CostEnergy + t.CostGrowth;
    }
}
