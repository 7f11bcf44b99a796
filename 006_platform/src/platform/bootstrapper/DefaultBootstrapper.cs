/*
 * Registers the Dao adapter and three cached shared components in the container.
 */
using com.valralor.commons.ioc.container;
using org.picocontainer;
using platform.service;
using static org.picocontainer.Characteristics;
using CallersBane.Server.Campaign;
using CallersBane.Server.Tournament;
namespace platform.bootstrapper
{
    public class DefaultBootstrapper : Bootstrapper
    {
        public void RegisterDependencies(MutablePicoContainer container)
        {
            container.AddAdapter(new DaoInjector());
            // The CACHE characteristic makes the container hand out one instance per component
            // instead of a new one per request.
            container.As(CACHE).AddComponent(typeof(VarsService));
			container.As(CACHE).AddComponent(typeof(TournamentRegistry));
			container.As(CACHE).AddComponent(typeof(CampaignRegistry));
        }
    }
}
