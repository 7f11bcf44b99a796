/*
 * Resolves a Type from a string name; handling of unknown names is left to implementers.
 */
using System;

namespace platform.util.function {
	public interface IClassProvider {
		Type GetClass(string name);
	}
}
