/*
 * Builds a container in a fixed order. It creates an empty ReAddingAllowedPicoContainer,
 * instantiates the bootstrappers for the current mode, and lets each register its common and then
 * its mode-specific dependencies. After that, each PostRegistrationBootstrapper gets a second
 * pass. The BootstrapperFactory is created lazily with DefaultBootstrapper registered first, so
 * later bootstrappers can replace its components under the same keys. Register calls forward to
 * that factory; SetBootstrapperFactory swaps it, and the default registration is then present only
 * if the new factory has it.
 */
using System;
using System.Collections.Generic;
using org.picocontainer;
using com.valralor.commons.system.environment;
using com.valralor.commons.system.collections;
using com.valralor.commons.ioc.container;

namespace com.valralor.commons.ioc.container {
	public class ContainerBuilder {
		private BootstrapperFactory bootstrapperFactory;
		private readonly RuntimeMode runtimeMode;

		public ContainerBuilder() : this(RuntimeMode.GetInstance()) {
		}

		public ContainerBuilder(RuntimeMode runtimeMode) {
			this.runtimeMode = runtimeMode;
		}

		public PicoContainer Build()
		{
			MutablePicoContainer mutableContainer = CreateMutableContainer();
			// Bootstrappers are instantiated once per Build, and the same instances serve both
			// passes.
			IEnumerable<Bootstrapper> bootstrappers = GetBootstrapperFactory().Create();
			RegisterDependencies(mutableContainer, bootstrappers);
			// Runs only after every bootstrapper has registered, so post-registration code sees
			// all components whatever the bootstrapper order.
			PostRegistration(mutableContainer, bootstrappers);
			return mutableContainer;
		}

		private void RegisterDependencies(MutablePicoContainer mutableContainer, IEnumerable<Bootstrapper> bootstrappers)
		{
			foreach (Bootstrapper bootstrapper in bootstrappers) {
				// Mode-specific registrations run after the bootstrapper's common ones, so a
				// mode-specific registration with the same key replaces a common one.
				bootstrapper.RegisterDependencies(mutableContainer);
				BuildRuntimeModeAware(mutableContainer, bootstrapper);
			}
		}

		/// <summary>
		/// Exactly one of the three calls runs, because the current mode is always a single value.
		/// Staging goes to RegisterDependenciesForProduction, because IsProduction is true for
		/// staging.
		/// </summary>
		private void BuildRuntimeModeAware(MutablePicoContainer mutableContainer, Bootstrapper bootstrapper) {
			RuntimeModeAwareBootstrapper runtimeModeAware = bootstrapper as RuntimeModeAwareBootstrapper;
			if(runtimeModeAware != null) {
				if(runtimeMode.IsProduction()) {
					runtimeModeAware.RegisterDependenciesForProduction(mutableContainer);
				}
				if(runtimeMode.IsTest()) {
					runtimeModeAware.RegisterDependenciesForTest(mutableContainer);
				}
				if(runtimeMode.IsDevelopment()) {
					runtimeModeAware.RegisterDependenciesForDevelopment(mutableContainer);
				}
			}
		}

		private static void PostRegistration(MutablePicoContainer mutableContainer, IEnumerable<Bootstrapper> bootstrappers)
		{
			foreach (Bootstrapper bootstrapper in bootstrappers) {
				PostRegistration(mutableContainer, bootstrapper);
			}
		}

		private static void PostRegistration(MutablePicoContainer mutableContainer, Bootstrapper bootstrapper) {
			PostRegistrationBootstrapper postRegistrationBootstrapper = bootstrapper as PostRegistrationBootstrapper;
			if(postRegistrationBootstrapper != null) {
				postRegistrationBootstrapper.PostRegistration(mutableContainer);
			}
		}

		public void RegisterBootstrapper(Type bootstrapper) {
			GetBootstrapperFactory().RegisterBootstrapper(bootstrapper);
		}
		
		public void RegisterBootstrapperForProduction(Type bootstrapper) {
			GetBootstrapperFactory().RegisterBootstrapperForProduction(bootstrapper);
		}

		public void RegisterBootstrapperForDevelopmentMode(Type bootstrapper) {
			GetBootstrapperFactory().RegisterBootstrapperForDevelopmentMode(bootstrapper);
		}

		public void RegisterBootstrapperForTestMode(Type bootstrapper) {
			GetBootstrapperFactory().RegisterBootstrapperForTestMode(bootstrapper);
		}

		private BootstrapperFactory GetBootstrapperFactory()
		{
			// The lock makes the lazy creation happen once even when several threads call this
			// concurrently.
			lock(this) {
				if(bootstrapperFactory == null) {
					bootstrapperFactory = new BootstrapperFactory(runtimeMode);
					bootstrapperFactory.RegisterBootstrapper(typeof(DefaultBootstrapper));
				}
				return bootstrapperFactory;
			}
		}

		/// <summary>
		/// Passing null makes the next GetBootstrapperFactory call build a fresh factory with
		/// DefaultBootstrapper registered.
		/// </summary>
		public void SetBootstrapperFactory(BootstrapperFactory bootstrapperFactory) {
			this.bootstrapperFactory = bootstrapperFactory;
		}

		private static MutablePicoContainer CreateMutableContainer() {
			// This container lets a later registration under an existing key replace the earlier
			// one, which the mode-specific and later-bootstrapper overrides rely on.
			return new ReAddingAllowedPicoContainer();
		}
	}
}
