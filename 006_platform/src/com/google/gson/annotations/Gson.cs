/*
 * Field attributes that carry separate serialize and deserialize flags, both true by default, and
 * a replacement name fixed at construction.
 */
using System;

namespace com.google.gson.annotations
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ExposeAttribute : Attribute
	{

		public bool serialize = true, deserialize = true;
	}
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializedNameAttribute : Attribute
	{

		public readonly string Value;

		public SerializedNameAttribute(string value)
		{
			this.Value = value;
		}
	}
}
