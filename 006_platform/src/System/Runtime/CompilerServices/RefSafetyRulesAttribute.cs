/*
 * A module-only attribute that can appear once and is not inherited, holding one integer Version.
 */
using System;

namespace System.Runtime.CompilerServices {
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed class RefSafetyRulesAttribute : Attribute {
		public readonly int Version;

		public RefSafetyRulesAttribute(int a) : base() {
			// The constructor argument is stored unchanged in the read-only field.
			Version = a;
		}
	}
}
