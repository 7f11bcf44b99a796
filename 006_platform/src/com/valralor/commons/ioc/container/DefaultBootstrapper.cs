/*
 * Registers a LogInjector, so Logger dependencies can be injected, and the shared RuntimeMode
 * instance under the RuntimeMode type with caching.
 */
using org.picocontainer;
using com.valralor.commons.system.environment;
using com.valralor.commons.ioc.container;
using com.valralor.commons.ioc.container.injectors;

namespace com.valralor.commons.ioc.container {
	public class DefaultBootstrapper : Bootstrapper {
		public void RegisterDependencies(MutablePicoContainer container) {
			container.AddAdapter(new LogInjector());
			container.As(Characteristics.CACHE).AddComponent(typeof (RuntimeMode), RuntimeMode.GetInstance());
		}
	}
}
