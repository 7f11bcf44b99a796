/*
 * Wires the marketplace into the PicoContainer in two phases. RegisterDependencies registers every
 * marketplace component with the CACHE characteristic, so each resolves to one shared instance per
 * container. PostRegistration then fills the two composite validators with their concrete checks,
 * and it must run after registration because it resolves components from the container. The order
 * of the RegisterValidator calls fixes the order in which checks run, and therefore which message
 * a user sees when several fail.
 */
using com.valralor.commons.ioc.container;
using JetBrains.Annotations;
using org.picocontainer;
using platform.service.marketplace.deal;
using platform.service.marketplace.history;
using platform.service.marketplace.offer;
using platform.service.marketplace.validation.deal;
using platform.service.marketplace.validation.offer;
using static org.picocontainer.Characteristics;

namespace platform.service.marketplace.bootstrapper
{
	public class DefaultMarketplaceBootstrapper : Bootstrapper, PostRegistrationBootstrapper
	{
		public void RegisterDependencies(MutablePicoContainer container) {
			// Registered under the interface key, so anything asking for MarketplaceOfferValidator
			// receives the composite. The individual checks below are registered by their own
			// types so PostRegistration can fetch them.
			container.As(CACHE).AddComponent(typeof(MarketplaceOfferValidator), typeof(CompositeMarketplaceOfferValidator));
			container.As(CACHE).AddComponent(typeof(MarketplaceDealValidator), typeof(CompositeMarketplaceDealValidator));
			container.As(CACHE).AddComponent(typeof(MarketplaceOfferCardValidator));
			container.As(CACHE).AddComponent(typeof(MarketplaceOfferPriceValidator));
			container.As(CACHE).AddComponent(typeof(MarketplaceOfferProfileValidator));
			container.As(CACHE).AddComponent(typeof(MarketplaceDealOfferValidator));
			container.As(CACHE).AddComponent(typeof(MarketplaceDealCardValidator));
			container.As(CACHE).AddComponent(typeof(MarketplaceDealBuyerValidator));
			container.As(CACHE).AddComponent(typeof(MarketplaceTransactionFactory));
			container.As(CACHE).AddComponent(typeof(MarketplaceTransactionLogger));
			container.As(CACHE).AddComponent(typeof(MarketplaceOfferFactory));
			container.As(CACHE).AddComponent(typeof(MarketplaceOfferService));
			container.As(CACHE).AddComponent(typeof(OfferedCardProcessor));
			// The deal processor and post-processor interfaces each map to one composite
			// implementation, which MarketplaceDealMaker calls in turn.
			container.As(CACHE).AddComponent(typeof(MarketplaceDealProcessor), typeof(CompositeMarketplaceDealProcessor));
			container.As(CACHE).AddComponent(typeof(MarketplaceDealPostProcessor), typeof(CompositeMarketplaceDealPostProcessor));
			container.As(CACHE).AddComponent(typeof(MarketplaceOfferFinder));
			container.As(CACHE).AddComponent(typeof(LowestPriceOfferFinder));
			container.As(CACHE).AddComponent(typeof(MarketplaceDealMaker));
			container.As(CACHE).AddComponent(typeof(MarketplaceOfferCreator));
			container.As(CACHE).AddComponent(typeof(MarketplaceOfferCanceler));
			container.As(CACHE).AddComponent(typeof(MarketplaceTransactionFinder));
			container.As(CACHE).AddComponent(typeof(MarketplaceService));
		}

		public void PostRegistration(MutablePicoContainer container) {
			// With CACHE, this is the same instance injected into MarketplaceOfferCreator, so
			// validators added here take effect there. Offer checks run as ownership and
			// tradability first, then price, then the per-profile limit.
			var offerValidator = container.GetComponent<CompositeMarketplaceOfferValidator>();
			offerValidator.RegisterValidator(container.GetComponent<MarketplaceOfferCardValidator>());
			offerValidator.RegisterValidator(container.GetComponent<MarketplaceOfferPriceValidator>());
			offerValidator.RegisterValidator(container.GetComponent<MarketplaceOfferProfileValidator>());
			// Deal checks run in this order: expiry, card ownership by the marketplace profile,
			// then the buyer's identity and gold.
			var dealValidator = container.GetComponent<CompositeMarketplaceDealValidator>();
			dealValidator.RegisterValidator(container.GetComponent<MarketplaceDealOfferValidator>());
			dealValidator.RegisterValidator(container.GetComponent<MarketplaceDealCardValidator>());
			dealValidator.RegisterValidator(container.GetComponent<MarketplaceDealBuyerValidator>());
		}
	}
}
