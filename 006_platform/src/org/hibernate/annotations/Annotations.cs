using System;

namespace org.hibernate.annotations {

	/// <summary>
	/// Second-level cache hint. The store keeps every committed row in memory, so only
	/// EntityManager's sharing of immutable entities acts on caching; the hint itself is recorded.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CacheAttribute : Attribute {
		public readonly CacheConcurrencyStrategy Usage;
		public string region;
		public CacheAttribute(CacheConcurrencyStrategy usage) { Usage = usage; }
	}

	/// <summary>The entity is never written back: EntityManager skips it on flush and shares its instances.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ImmutableAttribute : Attribute {}

	/// <summary>Fetch hint for an association; collections are always loaded with their owner.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class FetchAttribute : Attribute {
		public readonly FetchMode Value;
		public FetchAttribute(FetchMode value) { Value = value; }
	}
}
