/*
 * Keeps enum constants in a SortedSet ordered by their numeric values, and offers Java-style
 * factories and Size/IsEmpty next to the ICollection members. Every factory and Clone goes through
 * the private constructor, so each instance gets the same comparer, and duplicate constants
 * collapse into one.
 */
namespace java.util {

  using System;
  using System.Collections.Generic;
  using System.Linq;


  /// <summary>Sorted set of enum constants (naturally ordered); backed by a <see cref="SortedSet{T}"/>.</summary>
  public sealed class EnumSet<T> : ICollection<T>, IReadOnlyCollection<T> where T : struct, System.Enum
  {
    readonly SortedSet<T> set;

    EnumSet( IEnumerable<T> items )
    {
      // Orders by each value converted to long, so in an enum with members valued 2 and -1 the -1
      // member is iterated first.
      set = new SortedSet<T>( items, Comparer<T>.Create( (a, b) => Convert.ToInt64( a ).CompareTo( Convert.ToInt64( b ) ) ) );
    }

    public static EnumSet<T> NoneOf() => new EnumSet<T>( new T[0] );
    public static EnumSet<T> AllOf() => new EnumSet<T>( (T[])Enum.GetValues( typeof( T ) ) );
    public static EnumSet<T> Of( params T[] items ) => new EnumSet<T>( items );
    public static EnumSet<T> CopyOf( IEnumerable<T> items ) => new EnumSet<T>( items );
    /// <summary>
    /// Builds a new SortedSet from the current contents, so later changes to either set do not
    /// affect the other.
    /// </summary>
    public EnumSet<T> Clone() => new EnumSet<T>( set );

    public bool Add( T item ) => set.Add( item );
    /// <summary>
    /// The explicit ICollection version throws away the bool that tells whether the item was new.
    /// </summary>
    void ICollection<T>.Add( T item ) => set.Add( item );
    /// <summary>
    /// The non-short-circuit | makes every item get added even after one has returned true. The
    /// result is true if any item was new.
    /// </summary>
    public bool AddAll( IEnumerable<T> items ) => items.Aggregate( false, (c, i) => set.Add( i ) | c );
    public bool Contains( T item ) => set.Contains( item );
    public bool Remove( T item ) => set.Remove( item );
    public void Clear() => set.Clear();
    public int Count => set.Count;
    public int Size() => set.Count;
    public bool IsEmpty() => set.Count == 0;
    public bool IsReadOnly => false;
    public void CopyTo( T[] array, int arrayIndex ) => set.CopyTo( array, arrayIndex );
    public IEnumerator<T> GetEnumerator() => set.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public override bool Equals( object obj ) => obj is EnumSet<T> other && set.SetEquals( other.set );
    /// <summary>
    /// Equal sets have equal counts, so this hash agrees with Equals.
    /// </summary>
    public override int GetHashCode() => set.Count;
  }

}
