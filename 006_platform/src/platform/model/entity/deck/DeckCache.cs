using System.Collections.Generic;

namespace platform.model.entity.deck
{
    /// <summary>
    /// Keeps loaded decks by id in one static map guarded by a lock; misses go to
    /// DeckEntity.FindDeck.
    /// </summary>
    public class DeckCache
    {
        private static readonly Dictionary<long,DeckEntity> cache = new Dictionary<long,DeckEntity>();
        public static DeckEntity GetDeck(long? id)
        {
            lock (cache)
            {
                DeckEntity deck;

                // The id must not be null, because the cast to long throws on null.
                if (!cache.TryGetValue((long)id, out deck))
                {
                    deck = DeckEntity.FindDeck(id);
                    
                    // A deck that is not found is not stored, so later calls for that id query
                    // again; stored decks are never removed.
                    if (deck == null)
                        return null;

                    cache[(long)id] = deck;
                }

                return deck;
            }
        }
    }
}
