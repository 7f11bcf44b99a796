/*
 * Mapping metadata for one entity field: its kind, column and write rules.
 */
#nullable enable
using System;
using System.Reflection;

namespace javax.persistence {
  /// <summary>Mapping metadata for one field.</summary>
  public sealed class PropertyMapping {
    public FieldInfo Field = default!;
    public string Name = default!;
    public Kinds Kind;
    public string ColumnName = default!;
    /// <summary>
    /// Index into row arrays; -1 until set.
    /// </summary>
    public int Column = -1;
    public bool IsId, Generated, Insertable = true, Updatable = true;
    public bool Balance;
    public EnumType? EnumType;
    public Type? Target;
    public string? MappedBy;
    public bool Cascade, OrphanRemoval;

    public override string ToString() => Field.DeclaringType!.Name + "." + Name + " -> " + ColumnName;

    public enum Kinds {
      /// <summary>
      /// Basic columns, references holding a foreign key, and collections loaded via MappedBy.
      /// </summary>
      Basic = 0,
      ManyToOne = 1,
      OneToMany = 2,
    }
  }
}
