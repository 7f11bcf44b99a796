/*
 * Renders .NET exceptions in Java's Throwable.toString style. ClassName maps common framework
 * exceptions to their Java counterparts, keeps the full name for types in Java-like namespaces,
 * and falls back to java.lang.RuntimeException. ToString joins that class name with the message,
 * unwrapping causes that RuntimeException wrapped.
 */
using System;
using java.lang;

namespace java.lang
{
	public static class JavaThrowable
	{
		/// <summary>
		/// The type tests run in order, so subclasses must come before their bases:
		/// ArgumentOutOfRangeException derives from ArgumentException, and ObjectDisposedException
		/// from InvalidOperationException. Moving a check lower would change the reported name.
		/// </summary>
		public static string ClassName(System.Exception e)
		{
			if (e is java.lang.NumberFormatException) 
				return "java.lang.NumberFormatException";
			if (e is System.NullReferenceException) return "java.lang.NullPointerException";
			if (e is System.InvalidCastException) return "java.lang.ClassCastException";
			if (e is System.ArgumentOutOfRangeException || e is System.IndexOutOfRangeException)
				return "java.lang.IndexOutOfBoundsException";
			if (e is System.ArgumentException) return "java.lang.IllegalArgumentException";
			if (e is System.ObjectDisposedException) return "java.nio.channels.ClosedChannelException";
			if (e is System.InvalidOperationException)
				return "java.lang.IllegalStateException";
			if (e is System.NotSupportedException) return "java.lang.UnsupportedOperationException";
			if (e is System.IO.IOException || e is System.Net.Sockets.SocketException) 
				return "java.io.IOException";
			if (e is System.Threading.ThreadInterruptedException) 
				return "java.lang.InterruptedException";
			if (e is System.FormatException) return "java.lang.IllegalArgumentException";
			if (e is System.Collections.Generic.KeyNotFoundException) return "java.util.NoSuchElementException";
			if (e is CallersBane.Gameplay.InvalidDeckException)
				return "battle.setup.function.deck.InvalidDeckException";

			// The more generic version for all other exceptions.
			string ns = e.GetType().Namespace??"";
			// In a nested type's FullName, '+' is replaced with Java's '$' separator, so
			// java.util.Outer+Inner becomes java.util.Outer$Inner.
			if (ns.StartsWith("platform",StringComparison.Ordinal) || 
				ns.StartsWith("java",StringComparison.Ordinal) || 
				ns.StartsWith("com.",StringComparison.Ordinal) || 
				ns.StartsWith("io.",StringComparison.Ordinal) || 
				ns.StartsWith("battle",StringComparison.Ordinal) || 
				ns.StartsWith("org.",StringComparison.Ordinal)) 
				// Types placed under their Java package name keep their Java class name
			return e.GetType().FullName.Replace('+', '$');

			return "java.lang.RuntimeException";
		}

		public static string ToString(System.Exception e) {
			string s = e.Message;
			// A RuntimeException built from a cause alone has that cause's ToString as its
			// message, so the cause is rendered recursively in Java form, giving e.g.
			// java.lang.RuntimeException: java.io.IOException: text.
			if (e is RuntimeException && e.InnerException != null && s == e.InnerException.ToString())
				s = ToString(e.InnerException);
			// Only the exact NullReferenceException type drops its message, so just
			// java.lang.NullPointerException is printed.
			if (e.GetType() == typeof(NullReferenceException)) s = null;
			return s == null ? ClassName(e) : ClassName(e) + ": " + s;
		}
	}
	
	public class InternalError : System.Exception
	{
		public InternalError(string message) : base(message) { }
	}
}
