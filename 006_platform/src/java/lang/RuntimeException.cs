/*
 * Exception types that follow Java naming: RuntimeException can wrap a cause, and AssertionError
 * builds its message from any detail object through JString.ValueOf.
 */
using System;

namespace java.lang
{
	/// <summary>
	/// Base class for unchecked exceptions.
	/// </summary>
	public class RuntimeException : System.Exception
	{
		public RuntimeException() {}

		public RuntimeException(string message) : base(message) { }

		public RuntimeException(string message, System.Exception cause) : base(message, cause) { }

		/// <summary>
		/// The cause's ToString text becomes the message, which JavaThrowable.ToString detects;
		/// with a null cause, null is passed as the message.
		/// </summary>
		public RuntimeException(System.Exception cause) : base(cause?.ToString(), cause) { }

	}
	
	public class AssertionError : System.Exception {
		public AssertionError() {}
		public AssertionError(object detail) : base(java.lang.JString.ValueOf(detail)) {}
	}
}
