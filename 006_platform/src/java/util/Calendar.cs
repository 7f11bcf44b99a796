/*
 * Keeps an instant and its calendar fields, Java-style, and converts between them lazily. The
 * instant lives in time and the fields in an array; each has a validity flag. Complete first runs
 * ComputeTime if fields were set since the last read, then ComputeFields, which refills every
 * field from the instant. Each Set stamps its field with a rising counter, and ComputeTime
 * compares these stamps to choose which fields name the day and the hour. Date math runs on epoch
 * days through DaysOf, DateOf and Week1Start, using the Gregorian rules for every year. Add and
 * Roll change the calendar through SetDate, MoveDays, Set or SetTimeInMillis.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace java.util {

  /// <summary>The numbers of Calendar's fields and of its month, weekday and name-style values.</summary>
  public abstract class CalendarFields
  {
    /// <summary>
    /// FIELD_COUNT sizes the fields and stamp arrays, and every table below is indexed by these
    /// numbers; DATE and DAY_OF_MONTH share index 5.
    /// </summary>
    public const int ERA = 0, YEAR = 1, MONTH = 2, WEEK_OF_YEAR = 3, WEEK_OF_MONTH = 4, DATE = 5, DAY_OF_MONTH = 5,
      DAY_OF_YEAR = 6, DAY_OF_WEEK = 7, DAY_OF_WEEK_IN_MONTH = 8, AM_PM = 9, HOUR = 10, HOUR_OF_DAY = 11,
      MINUTE = 12, SECOND = 13, MILLISECOND = 14, ZONE_OFFSET = 15, DST_OFFSET = 16, FIELD_COUNT = 17;
    public const int JANUARY = 0, FEBRUARY = 1, MARCH = 2, APRIL = 3, MAY = 4, JUNE = 5, JULY = 6, AUGUST = 7,
      SEPTEMBER = 8, OCTOBER = 9, NOVEMBER = 10, DECEMBER = 11;
    /// <summary>
    /// Weekdays run 1 to 7 from Sunday, matching the DayOfWeek helper below.
    /// </summary>
    public const int SUNDAY = 1, MONDAY = 2, TUESDAY = 3, WEDNESDAY = 4, THURSDAY = 5, FRIDAY = 6, SATURDAY = 7;
    public const int AM = 0, PM = 1;
    public const int ALL_STYLES = 0, SHORT = 1, LONG = 2;
  }

  /// <summary>
  /// An instant plus its calendar fields in a time zone, with Java's semantics: fields set are
  /// resolved into a time when one is next read (the most recently set way of naming a day wins),
  /// out-of-range values roll over while lenient, Add carries into larger fields and Roll does
  /// not. Days follow the Gregorian rules for every year (no Julian cut-over).
  /// </summary>
  public abstract class Calendar : CalendarFields, ICloneable, IComparable<Calendar>
  {
    const long DayMs = 86400000L, HourMs = 3600000L;
    /// <summary>
    /// .NET ticks at the Unix epoch, used to turn epoch milliseconds into DateTime values and back.
    /// </summary>
    static readonly long EpochTicks = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ).Ticks;
    /// <summary>
    /// Indexed by field number and used as the message of the ArgumentException for a bad field.
    /// </summary>
    static readonly string[] FieldNames = { "ERA", "YEAR", "MONTH", "WEEK_OF_YEAR", "WEEK_OF_MONTH", "DAY_OF_MONTH", "DAY_OF_YEAR",
      "DAY_OF_WEEK", "DAY_OF_WEEK_IN_MONTH", "AM_PM", "HOUR", "HOUR_OF_DAY", "MINUTE", "SECOND", "MILLISECOND", "ZONE_OFFSET", "DST_OFFSET" };
    /// <summary>
    /// Per-field range tables indexed by field number; a non-lenient ComputeTime checks fields set
    /// by callers against Minimum and Maximum.
    /// </summary>
    static readonly int[] Minimum = { 0, 1, 0, 1, 0, 1, 1, 1, -1, 0, 0, 0, 0, 0, 0, -13 * 3600000, 0 };
    static readonly int[] GreatestMinimum = { 0, 1, 0, 1, 0, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, -13 * 3600000, 0 };
    static readonly int[] LeastMaximum = { 1, 292269054, 11, 52, 4, 28, 365, 7, 4, 1, 11, 23, 59, 59, 999, 14 * 3600000, 20 * 60000 };
    static readonly int[] Maximum = { 1, 292278994, 11, 53, 6, 31, 366, 7, 6, 1, 11, 23, 59, 59, 999, 14 * 3600000, 2 * 3600000 };

    /// <summary>Milliseconds since the epoch; valid while timeValid.</summary>
    protected long time;
    protected TimeZone zone;
    /// <summary>
    /// A new calendar has a valid time and invalid fields, so the fields are first computed when
    /// one is read.
    /// </summary>
    bool timeValid = true, fieldsValid, lenient = true;
    int firstDayOfWeek = SUNDAY, minimalDaysInFirstWeek = 1;
    int[] fields = new int[FIELD_COUNT];
    /// <summary>0: unset; 1: computed from the time; 2 and up: set by a caller, later sets higher.</summary>
    int[] stamp = new int[FIELD_COUNT];
    /// <summary>
    /// Starts at 2 so that every caller's Set ranks above the stamp 1 given to computed fields.
    /// </summary>
    int nextStamp = 2;

    /// <summary>
    /// Takes the current time; the fields wait until the first read.
    /// </summary>
    protected Calendar( TimeZone zone )
    {
      this.zone = zone;
      time = java.lang.JavaSystem.CurrentTimeMillis();
    }

    public static Calendar GetInstance() => new GregorianCalendar();
    public static Calendar GetInstance( TimeZone zone ) => new GregorianCalendar( zone );

    // ---- conversions between instants and wall-clock times

    public static DateTime ToUtcDateTime( long millis ) => new DateTime( EpochTicks + millis * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc );

    /// <summary>The wall-clock time of an instant in a zone.</summary>
    public static DateTime ToLocal( long millis, TimeZone zone ) =>
      DateTime.SpecifyKind( ToUtcDateTime( millis + zone.GetOffset( millis ) ), DateTimeKind.Unspecified );

    /// <summary>The instant of a wall-clock time in a zone; a time in a spring-forward gap is read with the offset before it.</summary>
    public static long FromLocal( DateTime local, TimeZone zone ) =>
      LocalToUtc( (local.Ticks - EpochTicks) / TimeSpan.TicksPerMillisecond, zone );

    static long LocalToUtc( long localMillis, TimeZone zone )
    {
      // Only the DateTime used to look up the offset is clamped, to keep it within the range a
      // DateTime can hold. The result subtracts that offset from the unclamped value, so times
      // beyond the range use the offset at the edge. Example: in a +1 h zone, local 3,600,000
      // gives 0.
      long clamped = Math.Max( Math.Min( localMillis, 253402214400000L ), -62135596800000L + DayMs );
      DateTime wall = new DateTime( EpochTicks + clamped * TimeSpan.TicksPerMillisecond, DateTimeKind.Unspecified );
      return localMillis - (long)zone.Info.GetUtcOffset( wall ).TotalMilliseconds;
    }

    // ---- day arithmetic over epoch days (day 0 is 1970-01-01, a Thursday)

    static long FloorDiv( long a, long b ) => a / b - ((a % b != 0 && (a < 0) != (b < 0)) ? 1 : 0);
    /// <summary>
    /// The result lies in 0..b-1 for a positive b: FloorMod(-1, 7) is 6, where -1 % 7 is -1.
    /// </summary>
    static int FloorMod( long a, int b ) => (int)(a - FloorDiv( a, b ) * b);

    /// <summary>The epoch day of a date; the month counts from 0 and may lie outside 0..11.</summary>
    static long DaysOf( long year, long month, long day )
    {
      // Moves whole years out of the month, so month -1 of 2024 becomes December 2023.
      year += FloorDiv( month, 12 );
      long m = FloorMod( month, 12 ) + 1;
      // Counted from March so the leap day ends the year: 367 * y / 400 style eras of 146097 days.
      long y = m <= 2 ? year - 1 : year;
      long era = FloorDiv( y, 400 );
      long yoe = y - era * 400;
      // Day of the year counted from March 1: March gives 0, and February gives (153 * 11 + 2) / 5
      // = 337.
      long doy = (153 * (m > 2 ? m - 3 : m + 9) + 2) / 5;
      long doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
      // Traced for 1970-01-01: y is 1969, era 4, yoe 369, doy 306 and doe 135080, and 4 * 146097 +
      // 135080 = 719468, so the subtraction makes that date day 0.
      return era * 146097 + doe - 719468 + day - 1;
    }

    /// <summary>
    /// Reverses DaysOf: it counts eras and years from the March-based day number and returns a
    /// 0-based month.
    /// </summary>
    static void DateOf( long epochDay, out long year, out int month, out int day )
    {
      long z = epochDay + 719468;
      long era = FloorDiv( z, 146097 );
      long doe = z - era * 146097;
      long yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
      long doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
      long mp = (5 * doy + 2) / 153;
      day = (int)(doy - (153 * mp + 2) / 5 + 1);
      // mp counts months from March, so mp 0 becomes month 2 (March) and mp 10 becomes month 0
      // (January).
      month = (int)(mp < 10 ? mp + 2 : mp - 10);
      // January and February close the March-based year, so they belong to the next calendar year.
      year = yoe + era * 400 + (month < 2 ? 1 : 0);
    }

    /// <summary>
    /// Day 0 gives FloorMod(4, 7) + 1 = 5, THURSDAY.
    /// </summary>
    static int DayOfWeek( long epochDay ) => FloorMod( epochDay + 4, 7 ) + 1;
    /// <summary>
    /// December works because DaysOf carries month 12 into January of the next year; February 2024
    /// gives 29.
    /// </summary>
    static int MonthLength( long year, int month ) => (int)(DaysOf( year, month + 1, 1 ) - DaysOf( year, month, 1 ));

    /// <summary>The first day of week 1 of a month or year that starts on the given day.</summary>
    long Week1Start( long periodStart )
    {
      // into is the number of days between the week's first day and periodStart.
      int into = FloorMod( DayOfWeek( periodStart ) - firstDayOfWeek, 7 );
      // If the partial week holding periodStart has at least minimalDaysInFirstWeek days, week 1
      // starts on that week's first day; otherwise it starts a week later. With Monday first and a
      // minimum of 4, a Friday January 1 gives into 4 and 3 days, so week 1 starts on Monday
      // January 4.
      return 7 - into >= minimalDaysInFirstWeek ? periodStart - into : periodStart - into + 7;
    }

    int WeekOfYear( long epochDay, long year )
    {
      long start = Week1Start( DaysOf( year, 0, 1 ) );
      // Days on or after next year's week 1 start are week 1 of the next year.
      if( epochDay >= Week1Start( DaysOf( year + 1, 0, 1 ) ) ) return 1;
      // Days before this year's week 1 are counted in the previous year's weeks.
      if( epochDay < start ) start = Week1Start( DaysOf( year - 1, 0, 1 ) );
      return (int)FloorDiv( epochDay - start, 7 ) + 1;
    }

    // ---- fields

    void ComputeFields()
    {
      // The offset is looked up at an instant clamped into the range a DateTime can hold.
      int offset = zone.GetOffset( Math.Max( Math.Min( time, 253402214400000L - DayMs ), -62135596800000L + DayMs ) );
      long local = time + offset;
      // Floor division puts times before 1970 on the right day: local -1 gives day -1 and ms
      // 86,399,999.
      long epochDay = FloorDiv( local, DayMs );
      int ms = (int)(local - epochDay * DayMs);
      DateOf( epochDay, out long year, out int month, out int day );
      fields[ERA] = year > 0 ? 1 : 0;
      // Year 0 becomes BC 1 and year -1 becomes BC 2.
      fields[YEAR] = (int)(year > 0 ? year : 1 - year);
      fields[MONTH] = month;
      fields[DAY_OF_MONTH] = day;
      fields[DAY_OF_YEAR] = (int)(epochDay - DaysOf( year, 0, 1 )) + 1;
      fields[DAY_OF_WEEK] = DayOfWeek( epochDay );
      // Days 1 to 7 give 1, days 8 to 14 give 2.
      fields[DAY_OF_WEEK_IN_MONTH] = (day - 1) / 7 + 1;
      fields[WEEK_OF_YEAR] = WeekOfYear( epochDay, year );
      // Counted from the month's week 1, so days before week 1 get week 0.
      fields[WEEK_OF_MONTH] = (int)FloorDiv( epochDay - Week1Start( epochDay - day + 1 ), 7 ) + 1;
      fields[HOUR_OF_DAY] = ms / 3600000;
      fields[AM_PM] = fields[HOUR_OF_DAY] / 12;
      fields[HOUR] = fields[HOUR_OF_DAY] % 12;
      fields[MINUTE] = ms / 60000 % 60;
      fields[SECOND] = ms / 1000 % 60;
      fields[MILLISECOND] = ms % 1000;
      fields[ZONE_OFFSET] = (int)zone.Info.BaseUtcOffset.TotalMilliseconds;
      // The part of the actual offset above the zone's base offset.
      fields[DST_OFFSET] = offset - fields[ZONE_OFFSET];
      // Stamp 1 marks every field as computed, which wipes the caller stamps, so later Sets only
      // compete with each other.
      for( int i = 0; i < FIELD_COUNT; i++ ) stamp[i] = 1;
      fieldsValid = true;
    }

    /// <summary>
    /// An unset field reads as the given default rather than as its stored value.
    /// </summary>
    int Field( int field, int unset ) => stamp[field] == 0 ? unset : fields[field];

    void ComputeTime()
    {
      // Defaults for unset fields: year 1970, era AD, January.
      long year = Field( YEAR, 1970 );
      if( Field( ERA, 1 ) == 0 ) year = 1 - year;
      int month = Field( MONTH, JANUARY );
      // Only caller-set fields are checked, and the day of the month is bounded by that month's
      // length: February 30, 2023 throws with the message DAY_OF_MONTH.
      if( !lenient )
        for( int f = 0; f < FIELD_COUNT; f++ )
          if( stamp[f] >= 2 && (fields[f] < Minimum[f] || fields[f] > (f == DAY_OF_MONTH ? MonthLength( year, month ) : Maximum[f])) )
            throw new ArgumentException( FieldNames[f] );

      // The way of naming the day that was set last wins; a week number goes with the weekday.
      int dowStamp = stamp[DAY_OF_WEEK];
      int dom = stamp[DAY_OF_MONTH], doy = stamp[DAY_OF_YEAR];
      // The week-based ways of naming a day rank by the later of their own stamp and the
      // DAY_OF_WEEK stamp, so setting the weekday after a week number keeps that week mode.
      int wom = stamp[WEEK_OF_MONTH] == 0 ? 0 : Math.Max( stamp[WEEK_OF_MONTH], dowStamp );
      int dowim = stamp[DAY_OF_WEEK_IN_MONTH] == 0 ? 0 : Math.Max( stamp[DAY_OF_WEEK_IN_MONTH], dowStamp );
      int woy = stamp[WEEK_OF_YEAR] == 0 ? 0 : Math.Max( stamp[WEEK_OF_YEAR], dowStamp );
      // best is the newest stamp; 0 means no day field was set, and the first of the month is
      // used.
      int best = Math.Max( Math.Max( dom, doy ), Math.Max( Math.Max( wom, dowim ), woy ) );
      // The weekday's distance from firstDayOfWeek; an unset DAY_OF_WEEK gives 0, the first day of
      // the week.
      int weekday = FloorMod( Field( DAY_OF_WEEK, firstDayOfWeek ) - firstDayOfWeek, 7 );
      long first = DaysOf( year, month, 1 ), day;
      if( best == 0 || best == dom ) day = first + Field( DAY_OF_MONTH, 1 ) - 1;
      else if( best == wom && stamp[WEEK_OF_MONTH] >= stamp[WEEK_OF_YEAR] )
        day = Week1Start( first ) + (fields[WEEK_OF_MONTH] - 1) * 7L + weekday;
      else if( best == dowim && stamp[DAY_OF_WEEK_IN_MONTH] >= stamp[WEEK_OF_YEAR] )
      {
        int dow = Field( DAY_OF_WEEK, firstDayOfWeek ), n = fields[DAY_OF_WEEK_IN_MONTH];
        // For n > 0, moves to the month's first matching weekday and then n - 1 weeks on; a
        // weekday set to Tuesday with n = 2 gives the second Tuesday.
        if( n > 0 ) day = first + FloorMod( dow - DayOfWeek( first ), 7 ) + (n - 1) * 7L;
        else
        {
          long last = DaysOf( year, month + 1, 1 ) - 1;
          // Counts back from the month's last matching weekday: n = -1 gives that day and n = -2
          // the one a week earlier.
          day = last - FloorMod( DayOfWeek( last ) - dow, 7 ) + (n + 1) * 7L;
        }
      }
      else if( best == doy ) day = DaysOf( year, 0, 1 ) + fields[DAY_OF_YEAR] - 1;
      else day = Week1Start( DaysOf( year, 0, 1 ) ) + (fields[WEEK_OF_YEAR] - 1) * 7L + weekday;

      // The 24-hour field is used unless HOUR or AM_PM was set later; HOUR 3 with PM gives 15.
      long hours = stamp[HOUR_OF_DAY] >= Math.Max( stamp[HOUR], stamp[AM_PM] )
        ? Field( HOUR_OF_DAY, 0 ) : Field( HOUR, 0 ) + 12L * Field( AM_PM, AM );
      long local = day * DayMs + hours * HourMs + Field( MINUTE, 0 ) * 60000L + Field( SECOND, 0 ) * 1000L + Field( MILLISECOND, 0 );
      // Offsets a caller set are applied as they are; otherwise the zone is asked about the
      // wall-clock time. Computed offsets have stamp 1 and do not count.
      time = stamp[ZONE_OFFSET] >= 2 || stamp[DST_OFFSET] >= 2
        ? local - Field( ZONE_OFFSET, (int)zone.Info.BaseUtcOffset.TotalMilliseconds ) - Field( DST_OFFSET, 0 )
        : LocalToUtc( local, zone );
      timeValid = true;
    }

    /// <summary>Brings the time and every field up to date.</summary>
    protected void Complete()
    {
      // After the time is resolved the fields are recomputed, so lenient values come back
      // normalized: January 32 reads as February 1.
      if( !timeValid ) { ComputeTime(); fieldsValid = false; }
      if( !fieldsValid ) ComputeFields();
    }

    public int Get( int field )
    {
      Complete();
      return fields[field];
    }

    public void Set( int field, int value )
    {
      // If only the time is valid, the fields are filled first, so the fields not set now keep the
      // current instant's values.
      if( timeValid && !fieldsValid ) ComputeFields();
      fields[field] = value;
      stamp[field] = nextStamp++;
      timeValid = fieldsValid = false;
    }

    /// <summary>
    /// DATE is the same index as DAY_OF_MONTH.
    /// </summary>
    public void Set( int year, int month, int date ) { Set( YEAR, year ); Set( MONTH, month ); Set( DATE, date ); }
    public void Set( int year, int month, int date, int hourOfDay, int minute ) { Set( year, month, date ); Set( HOUR_OF_DAY, hourOfDay ); Set( MINUTE, minute ); }
    public void Set( int year, int month, int date, int hourOfDay, int minute, int second ) { Set( year, month, date, hourOfDay, minute ); Set( SECOND, second ); }

    /// <summary>Unsets every field; the time is then read from the fields set afterwards, 1970-01-01 00:00 for the rest.</summary>
    public void Clear()
    {
      for( int i = 0; i < FIELD_COUNT; i++ ) fields[i] = stamp[i] = 0;
      timeValid = fieldsValid = false;
    }

    public void Clear( int field )
    {
      // Fields are filled first so that the other fields keep the current instant's values.
      if( timeValid && !fieldsValid ) ComputeFields();
      fields[field] = stamp[field] = 0;
      timeValid = fieldsValid = false;
    }

    public bool IsSet( int field )
    {
      if( timeValid && !fieldsValid ) ComputeFields();
      return stamp[field] != 0;
    }

    void SetDate( long year, int month, int day )
    {
      // The day is set last, so it has the newest stamp and names the day in ComputeTime. The time
      // fields keep stamp 1 from ComputeFields, so the wall-clock time stays the same.
      Set( ERA, year > 0 ? 1 : 0 );
      Set( YEAR, (int)(year > 0 ? year : 1 - year) );
      Set( MONTH, month );
      // Clamps to the new month: January 31 plus one month gives February 28, or 29 in a leap
      // year.
      Set( DAY_OF_MONTH, Math.Min( day, MonthLength( year, month ) ) );
      Complete();
    }

    /// <summary>
    /// Year 0 stands for BC 1, which matches the years DaysOf and DateOf use.
    /// </summary>
    long Year => fields[ERA] == 0 ? 1 - fields[YEAR] : fields[YEAR];
    long EpochDay => DaysOf( Year, fields[MONTH], fields[DAY_OF_MONTH] );

    /// <summary>
    /// Works on epoch days, so days carry across month and year ends.
    /// </summary>
    void MoveDays( long days )
    {
      DateOf( EpochDay + days, out long year, out int month, out int day );
      SetDate( year, month, day );
    }

    /// <summary>
    /// Adds to a field, carrying into larger ones. Days and longer keep the wall-clock time (the
    /// day of the month is pinned to the new month's length); hours and shorter add elapsed time.
    /// </summary>
    public void Add( int field, int amount )
    {
      // An amount of 0 returns before Complete, leaving any pending fields unresolved.
      if( amount == 0 ) return;
      Complete();
      switch( field )
      {
        case YEAR: SetDate( Year + amount, fields[MONTH], fields[DAY_OF_MONTH] ); break;
        case MONTH:
          // The total month count from year 0: January 2024 minus 1 gives 24287, which is month 11
          // of 2023.
          long months = Year * 12 + fields[MONTH] + amount;
          SetDate( FloorDiv( months, 12 ), FloorMod( months, 12 ), fields[DAY_OF_MONTH] );
          break;
        case WEEK_OF_YEAR: case WEEK_OF_MONTH: case DAY_OF_WEEK_IN_MONTH: MoveDays( 7L * amount ); break;
        case DAY_OF_MONTH: case DAY_OF_YEAR: case DAY_OF_WEEK: MoveDays( amount ); break;
        // Pairs of AM/PM steps move whole days; an odd step adds 12 hours of elapsed time, so 3
        // moves one day plus 12 hours.
        case AM_PM: MoveDays( amount / 2 ); SetTimeInMillis( time + amount % 2 * 12 * HourMs ); break;
        // Elapsed time: across a DST change the wall-clock hour can shift by a different amount.
        case HOUR: case HOUR_OF_DAY: SetTimeInMillis( time + amount * HourMs ); break;
        case MINUTE: SetTimeInMillis( time + amount * 60000L ); break;
        case SECOND: SetTimeInMillis( time + amount * 1000L ); break;
        case MILLISECOND: SetTimeInMillis( time + amount ); break;
        default: throw new ArgumentException( FieldNames[field] );
      }
    }

    public void Roll( int field, bool up ) => Roll( field, up ? 1 : -1 );

    /// <summary>Adds to one field within its range, leaving the larger fields as they are.</summary>
    public void Roll( int field, int amount )
    {
      Complete();
      int len = MonthLength( Year, fields[MONTH] );
      long jan1 = DaysOf( Year, 0, 1 ), yearLength = DaysOf( Year + 1, 0, 1 ) - jan1;
      int weekday = FloorMod( fields[DAY_OF_WEEK] - firstDayOfWeek, 7 );
      switch( field )
      {
        // The year is kept at 1 or above.
        case YEAR: SetDate( Math.Max( 1, fields[YEAR] + amount ), fields[MONTH], fields[DAY_OF_MONTH] ); break;
        case MONTH: SetDate( Year, FloorMod( fields[MONTH] + amount, 12 ), fields[DAY_OF_MONTH] ); break;
        // The day wraps within the month: January 31 rolled by +1 gives FloorMod(31, 31) + 1 = 1.
        case DAY_OF_MONTH: SetDate( Year, fields[MONTH], FloorMod( fields[DAY_OF_MONTH] - 1 + amount, len ) + 1 ); break;
        case DAY_OF_YEAR: MoveDays( FloorMod( fields[DAY_OF_YEAR] - 1 + amount, (int)yearLength ) + 1 - fields[DAY_OF_YEAR] ); break;
        // Stays in the same week, as defined by firstDayOfWeek.
        case DAY_OF_WEEK: MoveDays( FloorMod( weekday + amount, 7 ) - weekday ); break;
        case DAY_OF_WEEK_IN_MONTH:
          // How often this weekday occurs in the month: in a 31-day month, day 1 gives 5 and day 7
          // gives 4 (the 7th, 14th, 21st and 28th).
          int count = (len - (fields[DAY_OF_MONTH] - 1) % 7 - 1) / 7 + 1;
          MoveDays( 7L * (FloorMod( fields[DAY_OF_WEEK_IN_MONTH] - 1 + amount, count ) + 1 - fields[DAY_OF_WEEK_IN_MONTH]) );
          break;
        case WEEK_OF_YEAR: case WEEK_OF_MONTH:
          long start = field == WEEK_OF_YEAR ? jan1 : EpochDay - fields[DAY_OF_MONTH] + 1;
          long end = field == WEEK_OF_YEAR ? jan1 + yearLength - 1 : start + len - 1;
          int weeks = GetActualMaximum( field ) - GetActualMinimum( field ) + 1;
          int week = FloorMod( fields[field] - GetActualMinimum( field ) + amount, weeks ) + GetActualMinimum( field );
          long target = Week1Start( start ) + (week - 1) * 7L + weekday;
          // The target is clamped to the month or year, so a roll never leaves it.
          MoveDays( Math.Min( Math.Max( target, start ), end ) - EpochDay );
          break;
        case AM_PM: if( amount % 2 != 0 ) { Set( HOUR_OF_DAY, (fields[HOUR_OF_DAY] + 12) % 24 ); Complete(); } break;
        case HOUR_OF_DAY: Set( HOUR_OF_DAY, FloorMod( fields[HOUR_OF_DAY] + amount, 24 ) ); Complete(); break;
        // The hour wraps within the current half of the day.
        case HOUR: Set( HOUR_OF_DAY, FloorMod( fields[HOUR] + amount, 12 ) + 12 * fields[AM_PM] ); Complete(); break;
        case MINUTE: Set( MINUTE, FloorMod( fields[MINUTE] + amount, 60 ) ); Complete(); break;
        case SECOND: Set( SECOND, FloorMod( fields[SECOND] + amount, 60 ) ); Complete(); break;
        case MILLISECOND: Set( MILLISECOND, FloorMod( fields[MILLISECOND] + amount, 1000 ) ); Complete(); break;
        default: throw new ArgumentException( FieldNames[field] );
      }
    }

    // ---- ranges

    public int GetMinimum( int field ) => Minimum[field];
    public int GetMaximum( int field ) => Maximum[field];
    public int GetGreatestMinimum( int field ) => GreatestMinimum[field];
    public int GetLeastMaximum( int field ) => LeastMaximum[field];

    public int GetActualMinimum( int field )
    {
      // The actual minimum is 1 here, while the Minimum table holds -1.
      if( field == DAY_OF_WEEK_IN_MONTH ) return 1;
      if( field != WEEK_OF_MONTH ) return Minimum[field];
      Complete();
      long first = EpochDay - fields[DAY_OF_MONTH] + 1;
      // Week 0 exists only when the month begins before its week 1.
      return first < Week1Start( first ) ? 0 : 1;
    }

    /// <summary>The largest value the field takes in the current month or year.</summary>
    public int GetActualMaximum( int field )
    {
      Complete();
      long first = EpochDay - fields[DAY_OF_MONTH] + 1, last = first + MonthLength( Year, fields[MONTH] ) - 1;
      switch( field )
      {
        case DAY_OF_MONTH: return (int)(last - first + 1);
        case DAY_OF_YEAR: return (int)(DaysOf( Year + 1, 0, 1 ) - DaysOf( Year, 0, 1 ));
        // A 31-day month gives 30 / 7 + 1 = 5.
        case DAY_OF_WEEK_IN_MONTH: return (int)(last - first) / 7 + 1;
        case WEEK_OF_MONTH: return (int)FloorDiv( last - Week1Start( first ), 7 ) + 1;
        case WEEK_OF_YEAR:
          long dec31 = DaysOf( Year + 1, 0, 1 ) - 1;
          int week = WeekOfYear( dec31, Year );
          // If December 31 already falls in next year's week 1, the week a seven-day step earlier
          // gives the year's last week.
          return week == 1 ? WeekOfYear( dec31 - 7, Year ) : week;
        default: return Maximum[field];
      }
    }

    // ---- names

    public string GetDisplayName( int field, int style, CultureInfo locale )
    {
      // A null locale falls back to the invariant culture.
      var format = (locale ?? CultureInfo.InvariantCulture).DateTimeFormat;
      int value = Get( field );
      switch( field )
      {
        case MONTH: return style == LONG ? format.MonthNames[value] : format.AbbreviatedMonthNames[value];
        // DayNames starts at Sunday with index 0, while SUNDAY is 1.
        case DAY_OF_WEEK: return style == LONG ? format.DayNames[value - 1] : format.AbbreviatedDayNames[value - 1];
        case AM_PM: return value == AM ? format.AMDesignator : format.PMDesignator;
        case ERA: return value == 1 ? "AD" : "BC";
        default: return null;
      }
    }

    /// <summary>Every name of the field's values with the value; ALL_STYLES gives long and short names.</summary>
    public IDictionary<string, int> GetDisplayNames( int field, int style, CultureInfo locale )
    {
      var format = (locale ?? CultureInfo.InvariantCulture).DateTimeFormat;
      var names = new Dictionary<string, int>();
      // ALL_STYLES takes both passes; a name shared by both styles maps to the same value either
      // way.
      for( int s = SHORT; s <= LONG; s++ )
      {
        if( style != ALL_STYLES && style != s ) continue;
        switch( field )
        {
          case MONTH: for( int m = 0; m < 12; m++ ) names[s == LONG ? format.MonthNames[m] : format.AbbreviatedMonthNames[m]] = m; break;
          case DAY_OF_WEEK: for( int d = 0; d < 7; d++ ) names[s == LONG ? format.DayNames[d] : format.AbbreviatedDayNames[d]] = d + 1; break;
          case AM_PM: names[format.AMDesignator] = AM; names[format.PMDesignator] = PM; break;
          case ERA: names["BC"] = 0; names["AD"] = 1; break;
          // Any other field returns null rather than an empty map.
          default: return null;
        }
      }
      return names;
    }

    // ---- time, zone and settings

    public long GetTimeInMillis()
    {
      Complete();
      return time;
    }

    public void SetTimeInMillis( long millis )
    {
      // Stamps stay as they are until ComputeFields resets them on the next read.
      time = millis;
      timeValid = true;
      fieldsValid = false;
    }

    public Date GetTime() => new Date( GetTimeInMillis() );
    public void SetTime( Date date ) => SetTimeInMillis( date.GetTime() );

    public TimeZone GetTimeZone() => zone;

    /// <summary>The instant stays; the fields are read again in the new zone.</summary>
    public void SetTimeZone( TimeZone value )
    {
      zone = value;
      // While sets are pending, they are resolved in the new zone instead.
      if( timeValid ) fieldsValid = false;
    }

    public void SetLenient( bool lenient ) => this.lenient = lenient;
    public bool IsLenient() => lenient;
    public int GetFirstDayOfWeek() => firstDayOfWeek;
    /// <summary>
    /// Pending fields are resolved under the old week rules first; the fields are then recomputed
    /// with the new value.
    /// </summary>
    public void SetFirstDayOfWeek( int value ) { Complete(); firstDayOfWeek = value; fieldsValid = false; }
    public int GetMinimalDaysInFirstWeek() => minimalDaysInFirstWeek;
    public void SetMinimalDaysInFirstWeek( int value ) { Complete(); minimalDaysInFirstWeek = value; fieldsValid = false; }

    /// <summary>
    /// Anything that is not a Calendar gives false.
    /// </summary>
    public bool Before( object when ) => when is Calendar c && CompareTo( c ) < 0;
    public bool After( object when ) => when is Calendar c && CompareTo( c ) > 0;
    public int CompareTo( Calendar other ) => GetTimeInMillis().CompareTo( other.GetTimeInMillis() );

    /// <summary>
    /// Compares the instant and the settings, with the zones compared by ID.
    /// </summary>
    public override bool Equals( object obj ) =>
      obj is Calendar c && GetTimeInMillis() == c.GetTimeInMillis() && lenient == c.lenient && firstDayOfWeek == c.firstDayOfWeek
      && minimalDaysInFirstWeek == c.minimalDaysInFirstWeek && zone.GetID() == c.zone.GetID();

    /// <summary>
    /// Uses only the instant, which calendars that are Equal share.
    /// </summary>
    public override int GetHashCode() => GetTimeInMillis().GetHashCode();

    public object Clone()
    {
      // The field and stamp arrays are copied, so Sets on the copy do not reach the original; the
      // zone object is shared.
      Calendar copy = (Calendar)MemberwiseClone();
      copy.fields = (int[])fields.Clone();
      copy.stamp = (int[])stamp.Clone();
      return copy;
    }
  }
}
