/*
 * Holds an instant as a count of milliseconds and compares, hashes and formats it. Ordering,
 * equality and hashing read only that count. JavaToString converts it to local time in the default
 * TimeZone and appends a GMT offset and a four-digit year.
 */
namespace java.util {



  public class Date : System.IComparable<Date>, IJavaHashCode, System.ICloneable, java.lang.IJavaToString
  {
    long fastTime;

    public Date() : this( java.lang.JavaSystem.CurrentTimeMillis() ) {}
    public Date( long date ) { fastTime = date; }

    public long GetTime() => fastTime;
    public void SetTime( long time ) => fastTime = time;
    public bool Before( Date when ) => fastTime < when.fastTime;
    public bool After( Date when ) => fastTime > when.fastTime;
    public int CompareTo( Date other ) => fastTime < other.fastTime ? -1 : fastTime == other.fastTime ? 0 : 1;

    public override bool Equals( object obj ) => obj is Date d && d.fastTime == fastTime;
    public override int GetHashCode() => JavaHashCode();
    /// <summary>
    /// Folds the high and low 32 bits together with XOR; for example, 2^32 + 5 gives 1 ^ 5 = 4.
    /// </summary>
    public int JavaHashCode() => (int)fastTime ^ (int)(fastTime >> 32);
    /// <summary>
    /// The only field is a long, so a clone changes independently of the original.
    /// </summary>
    public object Clone() => MemberwiseClone();

    public string JavaToString()
    {
      TimeZone zone = TimeZone.GetDefault();
      System.DateTime local = Calendar.ToLocal( fastTime, zone );
      // The offset in milliseconds becomes whole minutes. For example, -18000000 ms gives -300
      // minutes, which prints as "GMT-05:00", and a zero offset prints as plain "GMT".
      int offsetMinutes = zone.GetOffset( fastTime ) / 60000;
      string off = offsetMinutes == 0 ? "GMT"
        : "GMT" + (offsetMinutes < 0 ? "-" : "+") + (System.Math.Abs( offsetMinutes ) / 60).ToString( "00" ) + ":" + (System.Math.Abs( offsetMinutes ) % 60).ToString( "00" );
      return local.ToString( "ddd MMM dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture ) + " " + off + " " + local.Year.ToString( "0000" );
    }

    public override string ToString() => JavaToString();
  }
}
