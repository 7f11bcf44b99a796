/*
 * Keeps one static PicoContainer for the process: Set replaces it, Get returns it (null until
 * set), and IsInitialized tests for non-null.
 */
using org.picocontainer;

namespace com.valralor.commons.ioc.container {
	public sealed class ApplicationContainer {
		private static PicoContainer container;

		public static PicoContainer Get() {
			return container;
		}
		public static void Set(PicoContainer container) {
			ApplicationContainer.container = container;
		}
		public static bool IsInitialized() {
			return container != null;
		}
	}
}
