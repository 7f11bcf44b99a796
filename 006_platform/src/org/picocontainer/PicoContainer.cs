/*
 * Read side of the container: look up one component by object key or generic type, or list them
 * all.
 */
using System.Collections.Generic;

namespace org.picocontainer {
	public interface PicoContainer {
		object GetComponent(object componentKeyOrType);
		T GetComponent<T>();

		List<object> GetComponents();
	}
}
