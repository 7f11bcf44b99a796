/*
 * Smoke-tests a container factory. It forces the shared RuntimeMode to a given mode, builds a
 * container, and enumerates and logs its components. It then runs ShutdownServicesCommand on the
 * container. TestForAllModes runs production, staging, development and test in that order, each
 * through the same factory and builder.
 */
using org.picocontainer;
using org.slf4j;
using com.valralor.commons.system.environment;
using com.valralor.commons.ioc.container;

namespace com.valralor.commons.ioc.container {
	public sealed class ContainerFactoryTester {
		private static readonly Logger log = LoggerFactory.GetLogger(typeof (ContainerFactoryTester));

		private static void Test(AbstractContainerFactory containerFactory) {
			Test(containerFactory, RuntimeMode.TEST);
		}

		public static void TestForAllModes(AbstractContainerFactory containerFactory) {
			TestForProduction(containerFactory);
			TestForStaging(containerFactory);
			TestForDevelopment(containerFactory);
			Test(containerFactory);
		}
		
		public static void TestForProduction(AbstractContainerFactory containerFactory) {
			Test(containerFactory, RuntimeMode.PRODUCTION);
		}

		public static void TestForStaging(AbstractContainerFactory containerFactory) {
			Test(containerFactory, RuntimeMode.STAGING);
		}

		public static void TestForDevelopment(AbstractContainerFactory containerFactory) {
			Test(containerFactory, RuntimeMode.DEVELOPMENT);
		}

		public static void Test(AbstractContainerFactory containerFactory, string runtimeMode) {
			try {
				RuntimeMode.GetInstance().SetRuntimeMode(runtimeMode);
				// Create also registers a process-exit shutdown hook for every container built
				// here.
				ResolveContainer(containerFactory.Create());
			} finally {
				// Resetting to null rather than to the previous value discards any mode set before
				// the test; later reads fall back to system properties.
				RuntimeMode.GetInstance().SetRuntimeMode(null);
			}
		}

		private static void ResolveContainer(PicoContainer container)
		{
			int count = 0;
			string runtimeMode = RuntimeMode.GetInstance().GetCurrentRuntimeMode();
			log.Info(string.Format("Starting to resolve all components for IoC container in runtime mode {0}.", runtimeMode));
			log.Info("The following components are registered in the IoC container:\n");
			// Getting the components resolves each registered component, so a missing dependency
			// or failing constructor surfaces here as an exception. The listing is logged at Debug
			// and the surrounding messages at Info.
			foreach (object component in container.GetComponents()) {
				log.Debug(string.Format("{0}: {1}.", ++count, component.GetType().FullName));
			}
			log.Info(string.Format("The IoC container was successfully resolved for runtime mode {0}.", runtimeMode));
			new ShutdownServicesCommand(container).Run();
		}
	}
}
