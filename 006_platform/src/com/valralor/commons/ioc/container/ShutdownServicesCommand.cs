/*
 * Walks the components of a container in the order GetComponents returns them and calls Shutdown
 * on each one that implements Service. Other components are ignored, and an exception from one
 * Shutdown stops the loop for the rest.
 */
using org.picocontainer;
using com.valralor.commons.system.environment;
using com.valralor.commons.ioc.container;
using java.util;

namespace com.valralor.commons.ioc.container {
	internal class ShutdownServicesCommand {
		private readonly PicoContainer container;

		public ShutdownServicesCommand(PicoContainer container) {
			this.container = container;
		}

		public void Run() {
			foreach (object component in container.GetComponents()) {
				ShutdownServices(component);
			}
		}

		private static void ShutdownServices(object component)
		{
			Service service = component as Service;
			if(service != null) {
				service.Shutdown();
			}
		}
	}
}
