/*
 * A Calendar bound to either the default TimeZone or a given one. The field-based constructors
 * build a local DateTime and store it in the base time field through FromLocal.
 */
namespace java.util {



  public class GregorianCalendar : Calendar
  {
    public GregorianCalendar() : base( TimeZone.GetDefault() ) { }
    public GregorianCalendar( TimeZone zone ) : base( zone ) { }
    public GregorianCalendar( int year, int month, int dayOfMonth ) : this( year, month, dayOfMonth, 0, 0, 0 ) { }
    public GregorianCalendar( int year, int month, int dayOfMonth, int hourOfDay, int minute ) : this( year, month, dayOfMonth, hourOfDay, minute, 0 ) { }
    public GregorianCalendar( int year, int month, int dayOfMonth, int hourOfDay, int minute, int second )
      : base( TimeZone.GetDefault() )
    {
      // Month is zero-based and fields roll over because they are added. For example, (2020, 1,
      // 29) gives Jan 1, plus 1 month is Feb 1, plus 28 days is Feb 29, and month 12 lands in
      // January of the next year.
      System.DateTime local = new System.DateTime( year, 1, 1 ).AddMonths( month ).AddDays( dayOfMonth - 1 ).AddHours( hourOfDay )
        .AddMinutes( minute ).AddSeconds( second );
      time = FromLocal( local, zone );
    }

    /// <summary>
    /// Starts from a default-zone calendar and then overwrites its time with the given
    /// milliseconds.
    /// </summary>
    public static GregorianCalendar OfMillis( long millis )
    {
      GregorianCalendar c = new GregorianCalendar();
      c.SetTimeInMillis( millis );
      return c;
    }
  }
}
