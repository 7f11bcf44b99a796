/*
 * Contract for one registered component: its key, a type-match test, and getting its instance from
 * a container.
 */
using System;

namespace org.picocontainer {
	public interface ComponentAdapter {
		object GetComponentKey();

		bool Provides(Type requested);

		object GetComponentInstance(PicoContainer container, object into);
	}
}
