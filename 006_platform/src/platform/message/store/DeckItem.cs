using System.Collections.Generic;
using platform.model.entity.store;

namespace platform.message.store
{
    /// <summary>
    /// A ready-made deck for sale: its name, description and the scroll types in it.
    /// </summary>
    public class DeckItem : StoreItem
    {
        public readonly string deckName;
        public readonly string deckDescription;
        public readonly List<short?> cardTypeIds;
        public readonly bool isPurchased;

        public DeckItem(StoreItemEntity sie, string deckName, string deckDescription, List<short?> cardTypeIds, bool isPurchased)
            : base(sie)
        {
            this.deckName = deckName;
            this.deckDescription = deckDescription;
            this.cardTypeIds = cardTypeIds;
            this.isPurchased = isPurchased;
        }
    }
}
