/*
 * A DefaultPicoContainer that handles an adapter whose key is already present by removing the old
 * adapter and then adding the new one. The last registration for a key therefore wins.
 */
using org.picocontainer;
using org.slf4j;

namespace com.valralor.commons.ioc.container {
	internal class ReAddingAllowedPicoContainer : DefaultPicoContainer {
		private static readonly Logger log = LoggerFactory.GetLogger(typeof (ReAddingAllowedPicoContainer));

		internal ReAddingAllowedPicoContainer() {
		}

		protected override MutablePicoContainer AddAdapterInternal(ComponentAdapter componentAdapter) {
			object key = componentAdapter.GetComponentKey();
			if(GetComponentKeyToAdapterCache().ContainsKey(key)) {
				RemoveAdapter(key);
				log.Debug(string.Format("Component key removed {0} from adapter", componentAdapter));
			}

			return base.AddAdapterInternal(componentAdapter);
		}
	}
}
