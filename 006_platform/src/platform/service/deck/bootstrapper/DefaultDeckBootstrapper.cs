/*
 * Registers DeckRepairer as a cached component, which DeckRepairer.Get then resolves through
 * ServerContainer.
 */
using com.valralor.commons.ioc.container;
using org.picocontainer;

namespace platform.service.deck.bootstrapper
{
    public class DefaultDeckBootstrapper : Bootstrapper
    {
        public void RegisterDependencies(MutablePicoContainer container)
        {
            container.As(new Characteristics.Property[] { Characteristics.CACHE }).AddComponent(typeof(DeckRepairer));
        }
    }
}
