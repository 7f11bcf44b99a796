/*
 * Builds the application's dependency container by registering the default bootstrappers with the
 * inherited builder. ServerContainer creates one instance of this factory and calls Create on it.
 */
using com.valralor.commons.ioc.container;
using org.picocontainer;
using platform.service;
using platform.model.entity;
using platform.service.card.bootstrapper;
using platform.service.deck.bootstrapper;
using platform.service.gold.bootstrapper;
using platform.service.marketplace.bootstrapper;
using platform.service.profile.bootstrapper;
namespace platform.bootstrapper
{
    public class ContainerFactory : AbstractContainerFactory
    {
        public ContainerFactory() : base()
        {
            // General components are registered first, then the profile, card, deck, gold and
            // marketplace bootstrappers, in the order listed.
            GetBuilder().RegisterBootstrapper(typeof(DefaultBootstrapper));
            GetBuilder().RegisterBootstrapper(typeof(DefaultProfileBootstrapper));
            GetBuilder().RegisterBootstrapper(typeof(DefaultCardBootstrapper));
            GetBuilder().RegisterBootstrapper(typeof(DefaultDeckBootstrapper));
            GetBuilder().RegisterBootstrapper(typeof(DefaultGoldBootstrapper));
            GetBuilder().RegisterBootstrapper(typeof(DefaultMarketplaceBootstrapper));
        }
    }
}
