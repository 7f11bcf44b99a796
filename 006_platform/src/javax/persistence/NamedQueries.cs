/*
 * Keeps query delegates in name-keyed registries. TypedQuery resolves a select delegate by name
 * each time it executes, runs it with its collected parameters, then applies paging and element
 * coercion in memory. When a requested name is not yet known, lookup runs the static constructors
 * of [Entity] types once, so that queries they register become visible. Selects and Updates are
 * both guarded by locking Selects.
 */
namespace javax.persistence {

  using System;
  using System.Collections;
  using System.Collections.Generic;
  using java.util;


  /// <summary>
  /// Parameter values that query delegates read by position or by name. An absent key throws, while
  /// a stored null comes back as null.
  /// </summary>
  public sealed class QueryParams
  {
    internal readonly Dictionary<int, object> Positional = new Dictionary<int, object>();
    internal readonly Dictionary<string, object> Named = new Dictionary<string, object>( StringComparer.Ordinal );

    public object this[int position] =>
      Positional.TryGetValue( position, out object value ) ? value : throw new ArgumentException( "No value for parameter " + position );

    public object this[string name] =>
      Named.TryGetValue( name, out object value ) ? value : throw new ArgumentException( "No value for parameter :" + name );
  }

  public static class NamedQueries
  {
    public delegate IEnumerable SelectQuery( EntityManager em, QueryParams p );
    public delegate int UpdateQuery( EntityManager em, QueryParams p );

    static readonly Dictionary<string, SelectQuery> Selects = new Dictionary<string, SelectQuery>( StringComparer.Ordinal );
    static readonly Dictionary<string, UpdateQuery> Updates = new Dictionary<string, UpdateQuery>( StringComparer.Ordinal );
    static bool scanned;

    public static void Register( string name, SelectQuery query )
    {
      // Registering an existing name again replaces the earlier delegate.
      lock( Selects ) { Selects[name] = query; }
    }
    public static void RegisterUpdate( string name, UpdateQuery query )
    {
      // Updates are also guarded by the Selects lock, so both registries share one monitor.
      lock( Selects ) { Updates[name] = query; }
    }

    internal static SelectQuery Select( string name )
    {
      // The scan must run before the lookup, or names registered from entity static constructors
      // would not be found yet.
      EnsureScanned( name );
      lock( Selects ) { return Selects.TryGetValue( name, out SelectQuery q ) ? q : throw new ArgumentException( "Named query not known: " + name ); }
    }
    internal static UpdateQuery Update( string name )
    {
      EnsureScanned( name );
      lock( Selects )
      { return Updates.TryGetValue( name, out UpdateQuery q ) ? q : throw new ArgumentException( "Named update not known: " + name ); }
    }

    // Entity classes with static query blocks don't run those initializers until something touches them;
    // trigger cctors of classes marked [Entity] once so their queries get registered.
    static void EnsureScanned( string name )
    {
      // Returns early once the scan has run or the name is already known. After the flag is set,
      // unknown names throw without scanning again.
      lock( Selects )
        if( scanned || Selects.ContainsKey( name ) || Updates.ContainsKey( name ) ) return;
      foreach( Type t in typeof( NamedQueries ).Assembly.GetTypes() )
        if( Attribute.IsDefined( t, typeof( EntityAttribute ), false ) ) System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor( t.TypeHandle );
      lock( Selects ) scanned = true;
    }
  }

  public sealed class TypedQuery<R>
  {
    readonly EntityManager em;
    readonly string name;
    readonly QueryParams parameters = new QueryParams();
    int first;
    /// <summary>
    /// A max of -1 means no limit on the number of rows.
    /// </summary>
    int max = -1;

    internal TypedQuery( EntityManager em, string name ) { this.em = em; this.name = name; }

    public TypedQuery<R> SetParameter( int position, object value ) { parameters.Positional[position] = value; return this; }
    public TypedQuery<R> SetParameter( string paramName, object value ) { parameters.Named[paramName] = value; return this; }
    public TypedQuery<R> SetFirstResult( int firstResult ) { first = firstResult; return this; }
    public TypedQuery<R> SetMaxResults( int maxResults ) { max = maxResults; return this; }

    public List<R> GetResultList()
    {
      // The delegate is looked up and invoked again on every call, and its source is enumerated
      // only until the limit is reached.
      IEnumerable src = NamedQueries.Select( name )( em, parameters );
      List<R> result = new List<R>();
      int i = 0;
      foreach( object o in src )
      {
        // For example, with first=2 and max=3 over ten rows, rows 0 and 1 are skipped and rows 2
        // to 4 are added. At row 5 the count reaches 3 and the loop breaks.
        if( i++ < first ) continue;
        if( max >= 0 && result.Count >= max ) break;
        result.Add( Coerce( o ) );
      }
      return result;
    }

    public R GetSingleResult()
    {
      // Paging still applies here, so SetMaxResults(1) hides a second row that would otherwise
      // throw NonUniqueResultException.
      List<R> results = GetResultList();
      if( results.Count == 0 ) throw new NoResultException( "No entity found for query " + name );
      if( results.Count > 1 ) throw new NonUniqueResultException( "result returns more than one elements" );
      return results[0];
    }

    public int ExecuteUpdate() => NamedQueries.Update( name )( em, parameters );

    /// <summary>
    /// Values that are already R are cast directly. For primitive or decimal targets, including
    /// their nullable forms, the value is converted with the invariant culture; for example, a long
    /// 5 becomes an int when R is int.
    /// </summary>
    static R Coerce( object o )
    {
      if( o == null || o is R ) return (R)o;
      Type t = Nullable.GetUnderlyingType( typeof( R ) ) ?? typeof( R );
      if( t.IsPrimitive || t == typeof( decimal ) )
        return (R)Convert.ChangeType( o, t, System.Globalization.CultureInfo.InvariantCulture );
      // Any other mismatch is a plain cast, which throws InvalidCastException when the types are
      // incompatible.
      return (R)o;
    }
  }
}
