/*
 * Suggests a selling price for a card type and level. It uses the current lowest offer when one
 * exists, along with the number of copies for sale. Otherwise it uses a default derived from
 * rarity and level.
 */
using platform.model.entity.card;
using platform.message;
using platform.model.entity.marketplace;
using platform.model.entity.vars;
using platform.service.marketplace;
using platform.util;

namespace platform.message.marketplace
{
    public class MarketplaceCreateOfferInfo : MarketplaceMessage
    {
        private short? cardTypeId;
        private sbyte? cardLevel;
        /// <summary>
        /// Read from the gold transfer fee setting when the instance is created, and carried in the
        /// reply.
        /// </summary>
        private readonly float tax = Vars.GoldTransferFee();

        private int copiesForSale;
        private int lowestPrice;
        private int suggestedPrice;

        public override platform.message.Message Handle()
        {
            MarketplaceOfferEntity entity = GetMarketplaceService().GetLowestPriceOfferFor(cardTypeId, cardLevel);
            if (entity == null)
            {
                suggestedPrice = GetDefaultSuggested(cardTypeId.Value, (short)(cardLevel.HasValue ? cardLevel.Value : 0));
            } 
            else 
            {
                lowestPrice = entity.GetPrice();
                copiesForSale = GetMarketplaceService().GetCopiesForSale(cardTypeId, cardLevel);
                suggestedPrice = lowestPrice;
            }

            return this;
        }

        private int GetDefaultSuggested(short cardTypeId, short level)
        {
            CardType cardType = CardType.Find(cardTypeId);
            int rarity = cardType.rarity;
            // A missing level counts as 0. Example: a common at level 0 gives 100 * 1 = 100, and
            // an uncommon at level 2 gives 500 * 3 = 1500. Any rarity other than common or
            // uncommon uses 1000 per level step.
            return ((rarity == (int)Rarity.COMMON? 100 : rarity == (int)Rarity.UNCOMMON? 500 : 1000) * (level+1));
        }
    }
}
