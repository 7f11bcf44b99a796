/*
 * Registration side of the container; every method returns a MutablePicoContainer, so calls can be
 * chained.
 */
namespace org.picocontainer {
	public interface MutablePicoContainer : PicoContainer {

		MutablePicoContainer AddComponent(object implOrInstance);

		/// <summary>
		/// The params array lets callers leave out parameters entirely.
		/// </summary>
		MutablePicoContainer AddComponent(object key, object implOrInstance, params Parameter[] parameters);

		MutablePicoContainer AddAdapter(ComponentAdapter componentAdapter);

		MutablePicoContainer As(params Characteristics.Property[] properties);
	}
}
