using System;
namespace java.lang
{
	/// <summary>
	/// Marks a class, constructor, method or field that should no longer be used
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Field)]
	public sealed class DeprecatedAttribute : Attribute
	{
		/// <summary>
		/// Carries no message; it only marks the target.
		/// </summary>
		public DeprecatedAttribute() { }
	}
}
