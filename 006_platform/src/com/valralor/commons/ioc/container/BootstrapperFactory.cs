/*
 * Collects bootstrapper types in three per-mode lists and, on Create, instantiates the list chosen
 * by the current RuntimeMode, in registration order. RegisterBootstrapper appends a type to all
 * three lists, while the mode-specific methods append to one. The mode is read at Create time, not
 * at registration, so a mode change in between changes which list is used. Staging has no list of
 * its own and falls through to the production list.
 */
using System;
using System.Collections.Generic;
using com.valralor.commons.system.environment;

namespace com.valralor.commons.ioc.container {
	public class BootstrapperFactory {
		private readonly RuntimeMode runtimeMode;
		private readonly List<Type> developmentBootstrappers;
		private readonly List<Type> testBootstrappers;
		private readonly List<Type> productionBootstrappers;
		
		public BootstrapperFactory(RuntimeMode runtimeMode) {
			this.runtimeMode = runtimeMode;
			developmentBootstrappers = new List<Type>();
			testBootstrappers = new List<Type>();
			productionBootstrappers = new List<Type>();
		}

		/// <summary>
		/// Duplicates are not filtered: registering the same type twice yields two instances of it.
		/// </summary>
		public void RegisterBootstrapper(Type bootstrapper) {
			developmentBootstrappers.Add(bootstrapper);
			testBootstrappers.Add(bootstrapper);
			productionBootstrappers.Add(bootstrapper);
		}

		public void RegisterBootstrapperForDevelopmentMode(Type bootstrapper) {
			developmentBootstrappers.Add(bootstrapper);
		}

		public void RegisterBootstrapperForTestMode(Type bootstrapper) {
			testBootstrappers.Add(bootstrapper);
		}

		public void RegisterBootstrapperForProduction(Type bootstrapper) {
			productionBootstrappers.Add(bootstrapper);
		}

		public IEnumerable<Bootstrapper> Create() {
			return CreateInstances();
		}

		private IEnumerable<Bootstrapper> CreateInstances() {
			if(runtimeMode.IsDevelopment()) {
				return CreateInstances(developmentBootstrappers);
			} else if(runtimeMode.IsTest()) {
				return CreateInstances(testBootstrappers);
			} else {
				// Reached for production, staging and any mode that is neither development nor
				// test.
				return CreateInstances(productionBootstrappers);
			}
		}

		/// <summary>
		/// Validation runs before any instantiation, and each call builds fresh instances into a
		/// new list.
		/// </summary>
		private IEnumerable<Bootstrapper> CreateInstances(ICollection<Type> bootstrapperTypes){
			List<Bootstrapper> instances = new List<Bootstrapper>();
			ValidateBootstrapperList(bootstrapperTypes);
			foreach(Type bootstrapperType in bootstrapperTypes) {
				instances.Add(CreateInstance(bootstrapperType));
			}
			return instances;
		}

		private static Bootstrapper CreateInstance(Type bootstrapperType) {
			try {
				// The type needs a public parameterless constructor. Any failure, including the
				// cast when the type does not implement Bootstrapper, becomes a
				// BootstrapperException naming the type.
				return (Bootstrapper) Activator.CreateInstance(bootstrapperType);
			} catch(Exception e) {
				throw new BootstrapperException(string.Format("Error while trying to instantiate bootstrapper of type {0}: ", bootstrapperType.FullName), e);
			}
		}

		private void ValidateBootstrapperList(ICollection<Type> bootstrapperTypes) {
			// The message uses GetCurrentRuntimeMode, so in staging it reports stagingMode even
			// though the production list was the one checked.
			if(bootstrapperTypes.Count == 0) {
				throw new BootstrapperException(string.Format("No bootstrapper registered for runtime mode {0}.", runtimeMode.GetCurrentRuntimeMode()));
			}
		}
	}
}
