/*
 * Supplies Logger instances to the container. A component being injected gets a logger named after
 * its own class, and a lookup without an InjectInto target gets the logger named root.
 */
using System;
using org.picocontainer;
using org.picocontainer.injectors;
using org.slf4j;

namespace com.valralor.commons.ioc.container.injectors {
	public class LogInjector : FactoryInjector<Logger> {
		public override Logger GetComponentInstance(PicoContainer container, object into) {
			InjectInto injectInto = into as InjectInto;
			if(injectInto != null) {
				return GetLogger(injectInto.GetIntoClass());
			}
			return GetRootLogger();
		}

		internal Logger GetLogger(Type loggingClass) {
			return LoggerFactory.GetLogger(loggingClass);
		}

		internal Logger GetRootLogger() {
			return LoggerFactory.GetLogger("root");
		}
   	}
}
