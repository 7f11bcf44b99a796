using System;

namespace javax.persistence {

	/** <summary> class for marking fields to map to columns. </summary> */
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ColumnAttribute : Attribute {
		/** <summary> may be null </summary> */
		public readonly string Name;
		/// <summary>
		/// Defaults follow the Java annotation: a column accepts null and is written on both insert
		/// and update unless set otherwise.
		/// </summary>
		public bool nullable = true, insertable = true, updatable = true;

		/// <summary>
		/// Without a name the column name comes from elsewhere, so Name stays null.
		/// </summary>
		public ColumnAttribute() {}
		public ColumnAttribute(string name) { Name = name; }
	}

	/** <summary> all non-transient, non-static fields are persisted, like Java </summary> */
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TransientAttribute : Attribute {}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class BalanceAttribute : Attribute {}

	/// <summary>
	/// Value chooses how the enum is stored, as chosen by EnumType.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class EnumeratedAttribute : Attribute {
		public readonly EnumType Value;
		public EnumeratedAttribute(EnumType value) { Value = value; }
	}
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TemporalAttribute : Attribute {
		public readonly TemporalType Value;
		public TemporalAttribute(TemporalType value) { Value = value; }
	}

	/// <summary>
	/// optional defaults to true, so the field may hold no value unless marked otherwise.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class BasicAttribute : Attribute {
		public bool optional = true;
	}
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class LobAttribute : Attribute {}

	/** <summary> for associations; the foreign key references the referenced column </summary> */
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ManyToOneAttribute : Attribute {
		/// <summary>
		/// optional defaults to true, so the association may be absent unless marked otherwise.
		/// </summary>
		public bool optional = true;
	}
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class JoinColumnAttribute : Attribute {
		public readonly string Name;
		public bool nullable = true, insertable = true, updatable = true;
		/// <summary>
		/// Name is the foreign key column; the flags default as on ColumnAttribute.
		/// </summary>
		public JoinColumnAttribute(string name) { Name = name; }
	}

	/** <summary> for collection types, for managed fields of entities </summary> */
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class OneToManyAttribute : Attribute {
		/// <summary>
		/// Names the field on the element type that carries the ManyToOne side.
		/// </summary>
		public string mappedBy; // the other side has to have ManyToOne attribute
		/// <summary>
		/// An empty array means no operation cascades to the elements.
		/// </summary>
		public CascadeType[] cascade = {};
		public FetchType fetch;
		public bool orphanRemoval;
	}

	/** <summary> life cycle of entities </summary> */
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class PostLoadAttribute : Attribute {}
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class PreUpdateAttribute : Attribute {}
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class PrePersistAttribute : Attribute {}

	/** <summary> query definitions </summary> */
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=true)]
	public sealed class NamedQueryAttribute : Attribute {
		public readonly string Name;
		public readonly string Query;
		public NamedQueryAttribute(string name, string query) {
			Name = name;
			Query = query;
		}
	}
}
