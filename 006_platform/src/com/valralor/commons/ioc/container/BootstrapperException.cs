/*
 * Runtime exception thrown by BootstrapperFactory when a mode has no bootstrappers or a
 * bootstrapper type fails to instantiate.
 */
using System;
using java.lang;

namespace com.valralor.commons.ioc.container {
	public class BootstrapperException : RuntimeException {
		public BootstrapperException(string message) : base(message) {}

		public BootstrapperException(string message, System.Exception cause) : base(message, cause ) {}
	}
}
