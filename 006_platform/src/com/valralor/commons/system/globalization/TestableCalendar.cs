/*
 * Wraps a java.util.Calendar and exposes part of its API, with every method passing straight
 * through to the same-named call on the wrapped instance and adding no logic of its own. All state
 * lives in the wrapped calendar, which Now builds in NewCalendar or receives through SetCalendar.
 */
using java.util;
using System;
using System.Collections.Generic;

namespace com.valralor.commons.system.globalization
{
    public class TestableCalendar
    {
        /// <summary>
        /// Only the reference is kept, so other holders of the same Calendar see, and cause, the
        /// same changes.
        /// </summary>
        private readonly Calendar calendar;

        public TestableCalendar(Calendar calendar)
        {
            // A null calendar is accepted here and fails only at the first forwarded call.
            this.calendar = calendar;
        }

        /// <summary>
        /// Add carries overflow into larger fields. Roll, by contrast, changes only the given
        /// field.
        /// </summary>
        public void Add(int field, int amount)
        {
            calendar.Add(field, amount);
        }

        /// <summary>
        /// A lenient calendar normalises out-of-range values such as day 32. A non-lenient one
        /// rejects them when the fields are next computed.
        /// </summary>
        public void SetLenient(bool lenient)
        {
            calendar.SetLenient(lenient);
        }

        public void Set(int year, int month, int date, int hourOfDay, int minute)
        {
            // month is zero-based, as in the wrapped Calendar.
            calendar.Set(year, month, date, hourOfDay, minute);
        }

        public void Set(int year, int month, int date, int hourOfDay, int minute, int second)
        {
            calendar.Set(year, month, date, hourOfDay, minute, second);
        }

        public bool IsLenient()
        {
            return calendar.IsLenient();
        }

        public IDictionary<string, int> GetDisplayNames(int field, int style, System.Globalization.CultureInfo locale)
        {
            return calendar.GetDisplayNames(field, style, locale);
        }

        public void Roll(int field, bool up)
        {
            calendar.Roll(field, up);
        }

        public int Get(int field)
        {
            return calendar.Get(field);
        }

        public java.util.Date GetTime()
        {
            return calendar.GetTime();
        }

        /// <summary>
        /// Unsets every field, leaving them undefined until they are set again.
        /// </summary>
        public void Clear()
        {
            calendar.Clear();
        }

        public int GetGreatestMinimum(int field)
        {
            return calendar.GetGreatestMinimum(field);
        }

        public int GetActualMaximum(int field)
        {
            return calendar.GetActualMaximum(field);
        }

        public void Set(int year, int month, int date)
        {
            calendar.Set(year, month, date);
        }

        public int GetActualMinimum(int field)
        {
            return calendar.GetActualMinimum(field);
        }

        public void Clear(int field)
        {
            calendar.Clear(field);
        }

        public void Roll(int field, int amount)
        {
            calendar.Roll(field, amount);
        }

        public void Set(int field, int value)
        {
            calendar.Set(field, value);
        }

        public int GetMinimum(int field)
        {
            return calendar.GetMinimum(field);
        }

        /// <summary>
        /// The comparison is by time value. An argument that is not a Calendar gives false.
        /// </summary>
        public bool Before(object when)
        {
            return calendar.Before(when);
        }

        public bool IsSet(int field)
        {
            return calendar.IsSet(field);
        }

        public int GetLeastMaximum(int field)
        {
            return calendar.GetLeastMaximum(field);
        }

        public java.util.TimeZone GetTimeZone()
        {
            return calendar.GetTimeZone();
        }

        public void SetTimeZone(java.util.TimeZone value)
        {
            calendar.SetTimeZone(value);
        }

        public int GetMinimalDaysInFirstWeek()
        {
            return calendar.GetMinimalDaysInFirstWeek();
        }

        public int GetMaximum(int field)
        {
            return calendar.GetMaximum(field);
        }

        /// <summary>
        /// Replaces the instant and recomputes the fields from it.
        /// </summary>
        public void SetTimeInMillis(long millis)
        {
            calendar.SetTimeInMillis(millis);
        }

        public void SetTime(java.util.Date date)
        {
            calendar.SetTime(date);
        }

        public bool After(object when)
        {
            return calendar.After(when);
        }

        public void SetFirstDayOfWeek(int value)
        {
            calendar.SetFirstDayOfWeek(value);
        }

        public void SetMinimalDaysInFirstWeek(int value)
        {
            calendar.SetMinimalDaysInFirstWeek(value);
        }

        public long GetTimeInMillis()
        {
            return calendar.GetTimeInMillis();
        }

        public string GetDisplayName(int field, int style, System.Globalization.CultureInfo locale)
        {
            return calendar.GetDisplayName(field, style, locale);
        }

        public int GetFirstDayOfWeek()
        {
            return calendar.GetFirstDayOfWeek();
        }
    }
}
