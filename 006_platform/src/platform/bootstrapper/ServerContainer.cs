/*
 * Lazily creates and returns the shared application container.
 */
using com.valralor.commons.ioc.container;
using org.picocontainer;
namespace platform.bootstrapper
{
    public sealed class ServerContainer
    {
        private static readonly object Lock = new object();
        private ServerContainer()
        {
        }

        public static PicoContainer GetContainer()
        {
            // The lock keeps two threads from both seeing an uninitialised container and building
            // it twice.
            lock (Lock)
            {
                if (!ApplicationContainer.IsInitialized())
                {
                    ContainerFactory factory = new ContainerFactory();
                    ApplicationContainer.Set(factory.Create());
                }
                return ApplicationContainer.Get();
            }
        }
    }
}
