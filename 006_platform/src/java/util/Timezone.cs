/*
 * Wraps a System.TimeZoneInfo together with the id it was requested under, plus a process-wide
 * default that is created lazily. GetTimeZone tries GMT/UTC first, then the id as given, then a
 * small IANA-to-Windows table, and otherwise falls back to UTC. GetOffset gives the zone's UTC
 * offset at an instant in milliseconds.
 */
namespace java.util {



  public sealed class TimeZone
  {
    static TimeZone defaultZone;

    public readonly System.TimeZoneInfo Info;
    readonly string id;

    TimeZone( string id, System.TimeZoneInfo info ) { this.id = id; Info = info; }

    public string GetID() => id;
    /// <summary>
    /// The first call builds the default from the system's local zone. SetDefault replaces it for
    /// all later callers, including Date.JavaToString.
    /// </summary>
    public static TimeZone GetDefault() => defaultZone ?? (defaultZone = new TimeZone( System.TimeZoneInfo.Local.Id, System.TimeZoneInfo.Local ));
    public static void SetDefault( TimeZone zone ) => defaultZone = zone;
    public static TimeZone GetTimeZone( string id )
    {
      if( id == "GMT" || id == "UTC" ) return new TimeZone( id, System.TimeZoneInfo.Utc );
      // Lookup failures are swallowed so that the mapping table gets a chance.
      try { return new TimeZone( id, System.TimeZoneInfo.FindSystemTimeZoneById( id ) ); }
      catch( System.TimeZoneNotFoundException ) { }
      catch( System.InvalidTimeZoneException ) { }
      string win = IanaToWindows( id );
      if( win != null )
        try { return new TimeZone( id, System.TimeZoneInfo.FindSystemTimeZoneById( win ) ); }
        catch( System.TimeZoneNotFoundException ) { }
        catch( System.InvalidTimeZoneException ) { }
      // An unknown id yields UTC under the id "GMT", not under the requested id.
      return new TimeZone( "GMT", System.TimeZoneInfo.Utc );
    }
    static string IanaToWindows( string iana )
    {
      switch( iana )
      {
        case "Europe/Stockholm": return "W. Europe Standard Time";
        case "Europe/London": return "GMT Standard Time";
        case "America/New_York": return "Eastern Standard Time";
        case "America/Los_Angeles": return "Pacific Standard Time";
        default: return null;
      }
    }
    /// <summary>
    /// Asks for the offset at that exact UTC instant, so daylight-saving changes are reflected.
    /// </summary>
    public int GetOffset( long millis ) => (int)Info.GetUtcOffset( Calendar.ToUtcDateTime( millis ) ).TotalMilliseconds;
  }
}
