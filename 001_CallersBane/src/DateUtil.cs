/*
 * Makes date queries for today, in UTC or local time, that test the month and day of that date.
 */
using System;

internal static class DateUtil {

  public static DateQuery utcToday {
    get {
      return new DateQuery(DateTime.UtcNow.Date);
    }
  }

  public static DateQuery today {
    get
    {
      return new DateQuery(DateTime.Today);
    }
  }

  public class DateQuery {
    private DateTime dt;

    public DateQuery(DateTime dt) {
      // Dropping the time of day keeps comparisons on the calendar date alone.
      this.dt = dt.Date;
    }

    public bool isMonthAndDay(int month, int day)
    {
      return isMonth(month) && isDay(day);
    }

    public bool isDay(int day)
    {
      return day == dt.Day;
    }

    public bool isMonth(int month)
    {
      return month == dt.Month;
    }
  }
}
