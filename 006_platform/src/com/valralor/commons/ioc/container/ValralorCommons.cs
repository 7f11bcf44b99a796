/*
 * Declares container bootstrap contracts. One registers dependencies into a mutable container,
 * another runs after registration, and a mode-aware variant adds separate registrations for
 * production, test and development. Also declares a service contract with a single Shutdown
 * method.
 */
namespace com.valralor.commons.ioc.container
{
    public interface Bootstrapper
    {
        void RegisterDependencies(org.picocontainer.MutablePicoContainer container);
    }

    public interface PostRegistrationBootstrapper
    {
        void PostRegistration(org.picocontainer.MutablePicoContainer container);
    }

    public interface RuntimeModeAwareBootstrapper : Bootstrapper
    {
        void RegisterDependenciesForProduction(org.picocontainer.MutablePicoContainer container);
        void RegisterDependenciesForTest(org.picocontainer.MutablePicoContainer container);
        void RegisterDependenciesForDevelopment(org.picocontainer.MutablePicoContainer container);
    }
}

namespace com.valralor.commons.system.environment
{
    public interface Service
    {
        void Shutdown();
    }
}
