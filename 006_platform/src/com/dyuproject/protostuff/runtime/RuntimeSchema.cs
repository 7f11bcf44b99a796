/*
 * Caches one schema per message type: Instance is built once per T, creating Mapping from
 * typeof(T), and GetSchema returns that shared object.
 */
namespace com.dyuproject.protostuff.runtime
{
	public static class RuntimeSchema
	{

		public static Schema<T> GetSchema<T>()
		{
			return RuntimeSchema<T>.Instance;
		}
	}
	public sealed class RuntimeSchema<T> : Schema<T>
	{
		internal readonly MessageMapping Mapping = MessageMapping.For(typeof(T));

		private RuntimeSchema()
		{
		}
		public string MessageName()
		{
			return typeof(T).Name;
		}

		internal static readonly RuntimeSchema<T> Instance = new RuntimeSchema<T>();
	}
}
