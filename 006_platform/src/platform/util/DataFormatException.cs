/*
 * A FastException subtype that carries only a message.
 */
namespace platform.util
{
	public class DataFormatException : FastException
	{
		public DataFormatException(string message) : base(message)
		{
		}
	}
}
