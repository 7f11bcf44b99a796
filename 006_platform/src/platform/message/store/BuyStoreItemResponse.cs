using System.Collections.Generic;
using platform.model.entity.avatar;
using platform.model.entity.card;
using platform.model.entity.deck;

namespace platform.message.store
{
    /// <summary>
    /// The answer to a purchase: everything it granted, by kind. Bought avatar parts the buyer
    /// had already are not listed.
    /// </summary>
    public class BuyStoreItemResponse : Message
    {
        private List<Card> cards;
        private List<DeckInfo> deckInfos;
        private List<AvatarOutfitEntity> avatarOutfits;
        private List<int> avatarParts;
        private List<short> idols;

        public BuyStoreItemResponse(List<Card> cards, List<DeckInfo> deckInfos, List<AvatarOutfitEntity> avatarOutfits, List<int> avatarParts, List<short> idols)
        {
            this.cards = cards;
            this.deckInfos = deckInfos;
            this.avatarOutfits = avatarOutfits;
            this.avatarParts = avatarParts;
            this.idols = idols;
        }
    }
}
