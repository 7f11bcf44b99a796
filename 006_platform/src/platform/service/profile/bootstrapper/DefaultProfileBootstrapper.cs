/*
 * Registers the profile data factory and both profile services as cached PicoContainer components,
 * so each resolves to one shared instance whose constructor arguments the container supplies.
 */
using com.valralor.commons.ioc.container;
using org.picocontainer;

namespace platform.service.profile.bootstrapper
{
    public class DefaultProfileBootstrapper : Bootstrapper
    {
        public void RegisterDependencies(org.picocontainer.MutablePicoContainer container)
        {
            container.As(new Characteristics.Property[] { Characteristics.CACHE }).AddComponent(typeof(ProfileDataFactory));
            container.As(new Characteristics.Property[] { Characteristics.CACHE }).AddComponent(typeof(ProfileService));
            container.As(new Characteristics.Property[] { Characteristics.CACHE }).AddComponent(typeof(ProfileDataService));
        }
    }
}
