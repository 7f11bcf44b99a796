/*
 * Builds a PicoContainer through a ContainerBuilder tied to a RuntimeMode. Subclasses register
 * bootstrappers on the builder from GetBuilder before calling Create.
 */
using System;
using org.picocontainer;
using com.valralor.commons.system.environment;
using com.valralor.commons.ioc.container;

namespace com.valralor.commons.ioc.container {
	public abstract class AbstractContainerFactory {
		
		private readonly ContainerBuilder builder;
		
		protected AbstractContainerFactory() : this(RuntimeMode.GetInstance()) {
		}

		protected AbstractContainerFactory(RuntimeMode runtimeMode) {
			builder = new ContainerBuilder(runtimeMode);
		}
		
		public ContainerBuilder GetBuilder() {
			return builder;
		}
		
		public PicoContainer Create() {
			PicoContainer container = builder.Build();
			CreateShutdownServicesHook(container);
			return container;
		}
		
		protected virtual void CreateShutdownServicesHook(PicoContainer container) {
			// Each Create call adds another handler, so every container built here gets a
			// ShutdownServicesCommand run when the process exits.
			AppDomain.CurrentDomain.ProcessExit += (s, e) => { 
				new ShutdownServicesCommand(container).Run();
			};
		}
	}
}
