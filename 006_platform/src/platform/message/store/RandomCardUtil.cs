using System.Collections.Generic;
using battle.setup;
using platform.util;
using CardType = platform.model.entity.card.CardType;
using JavaRandom = CallersBane.Gameplay.JavaRandom;
using ResourceType = CallersBane.Gameplay.ResourceType;

namespace platform.message.store
{
    /// <summary>
    /// Picks random scroll types for the store and for limited runs, as server card types. A
    /// rarity is drawn the way the gameplay library draws one for a random scroll, so the odds
    /// are the same on both sides.
    /// </summary>
    public class RandomCardUtil
    {
        public static CardType GetRandomCardType()
        {
            return CardType.Find((short) CallersBane.Gameplay.RandomCardUtil.GetRandomCardType(GameplayCards.Cards()).Id);
        }

        /// <summary>
        /// A scroll of the given resource, of a randomly drawn rarity; when no public scroll of that
        /// rarity has the resource, one of any rarity. Null when no public scroll has it at all.
        /// </summary>
        public static CardType GetRandomCardType(ResourceType resource)
        {
            int rarity = CallersBane.Gameplay.RandomCardUtil.GetRandomCardType(GameplayCards.Cards()).Rarity;
            List<CardType> ofRarity = new List<CardType>();
            List<CardType> any = new List<CardType>();
            foreach (CardType cardType in CardType.AllPublic())
            {
                if (cardType.Color() != resource) continue;
                any.Add(cardType);
                if (cardType.rarity == rarity) ofRarity.Add(cardType);
            }
            List<CardType> from = ofRarity.Count != 0 ? ofRarity : any;
            if (from.Count == 0) return null;
            return from[global::battle.util.RandomUtil.Rnd(from.Count)];
        }

        /// <summary>
        /// A public scroll of the rarity, each with a chance in proportion to its limited weight;
        /// scrolls of weight 0 or less are never picked unless all are, in which case every one is
        /// equally likely. The same random state gives the same scroll.
        /// </summary>
        public static CardType GetRandomCardTypeWeighted(int rarity, JavaRandom rnd)
        {
            List<CardType> types = new List<CardType>();
            double total = 0;
            foreach (CardType cardType in CardType.AllPublic())
            {
                if (cardType.rarity != rarity) continue;
                types.Add(cardType);
                if (cardType.limitedWeight > 0) total += cardType.limitedWeight;
            }
            if (types.Count == 0) return null;
            if (total <= 0) return types[rnd.NextInt(types.Count)];
            double r = rnd.NextDouble() * total;
            CardType last = null;
            foreach (CardType cardType in types)
            {
                if (cardType.limitedWeight <= 0) continue;
                last = cardType;
                r -= cardType.limitedWeight;
                if (r < 0) return cardType;
            }
            return last;
        }
    }
}
