/*
 * Registers the card services in a PicoContainer with the CACHE characteristic, so the container
 * keeps one instance of each. CardService needs a Dao<Card, long?> that the container must be able
 * to supply.
 */
using com.valralor.commons.ioc.container;
using org.picocontainer;

namespace platform.service.card.bootstrapper
{
    public class DefaultCardBootstrapper : Bootstrapper
    {
        public void RegisterDependencies(MutablePicoContainer container)
        {
            container.As(new Characteristics.Property[] { Characteristics.CACHE }).AddComponent(typeof(CardService));
            container.As(new Characteristics.Property[] { Characteristics.CACHE }).AddComponent(typeof(CardHistoryLogger));
            container.As(new Characteristics.Property[] { Characteristics.CACHE }).AddComponent(typeof(CardStatisticsService));
        }
    }
}
