/*
 * Cancels a marketplace offer for its seller. It checks both arguments, loads the offer and
 * confirms the profile's id equals the seller id, throwing before any change if a check fails. It
 * then gives the card back to the seller through CardService and deletes the offer through
 * MarketplaceOfferService.
 */
using System;
using com.valralor.commons.system;
using platform.model.entity;
using platform.model.entity.marketplace;
using platform.service.card;


namespace platform.service.marketplace
{
 public class MarketplaceOfferCanceler
    {
     public MarketplaceOfferCanceler(MarketplaceOfferFinder offerFinder, CardService cardService, MarketplaceOfferService offerService)
    {
        
        this.offerFinder = offerFinder;
        this.cardService = cardService;
        this.offerService = offerService;
    }
     public void CancelOffer(long? offerId, Profile profile)
    {
        
        ObjectHelper.VerifyNotNull("Offer id", offerId);
        ObjectHelper.VerifyNotNull("Profile", profile);
        MarketplaceOfferEntity offer = offerFinder.Find(offerId);
        if (offer == null)
        {
            throw new NotFoundException("Invalid offer id.");
        }
        if (!profile.Id().Equals(offer.GetSellerId()))
        {
            throw new ArgumentException("Profile is not seller.");
        }
       // The owner change runs before the delete, and the seller id is cast to int for
       // ChangeOwner.
       cardService.ChangeOwner(offer.GetCard(), (int)(offer.GetSellerId()));
       offerService.Delete(offer);
    }
    private readonly MarketplaceOfferFinder offerFinder;
    private readonly CardService cardService;
    private readonly MarketplaceOfferService offerService;
    }
}
