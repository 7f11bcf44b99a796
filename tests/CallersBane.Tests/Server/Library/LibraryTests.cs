/*
 * Tests the ported library classes the server relies on: a Gson-style JSON serializer and tree,
 * java.util Calendar field arithmetic, zip streams and a hashed wheel timer. Each test builds its
 * own objects and shares no state with the others, so they can run in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using com.google.gson;
using io.netty.util;
using java.util;
using java.util.concurrent;
using java.util.zip;
using Xunit;
using TimeZone = java.util.TimeZone;
using Timeout = io.netty.util.Timeout;

namespace CallersBane.Tests.Server.Library
{
    public class LibraryTests
    {
        /// <summary>
        /// The nullable count is written as a plain number and read back as a long, 7 becoming 7L.
        /// </summary>
        class Inner { internal string tag; internal long? count; }
        class Sample
        {
            internal string name;
            internal int[][] grid;
            internal List<List<string>> words;
            internal Calendar when;
            internal Inner inner;
            /// <summary>
            /// Left null on purpose: the serializer omits null fields, so the key never appears and
            /// reads back as null.
            /// </summary>
            internal Inner missing;
        }

        [Fact]
        public void GsonWritesAndParsesNestedArraysAndACalendar()
        {
            var gson = new GsonBuilder().Create();
            var sample = new Sample
            {
                name = "<b>",
                grid = new[] { new[] { 1, 2 }, new int[0], new[] { 3 } },
                words = new List<List<string>> { new List<string> { "a\"b", "c\n" } },
                when = new GregorianCalendar(2013, Calendar.JANUARY, 31, 23, 59, 58),
                inner = new Inner { tag = "x", count = 7 },
            };

            string json = gson.ToJson(sample);
            Assert.Equal("{\"name\":\"\\u003cb\\u003e\",\"grid\":[[1,2],[],[3]],\"words\":[[\"a\\\"b\",\"c\\n\"]],"
                + "\"when\":{\"year\":2013,\"month\":0,\"dayOfMonth\":31,\"hourOfDay\":23,\"minute\":59,\"second\":58},"
                + "\"inner\":{\"tag\":\"x\",\"count\":7}}", json);

            var back = gson.FromJson<Sample>(json);
            Assert.Equal("<b>", back.name);
            Assert.Equal(new[] { 3 }, back.grid[2]);
            Assert.Empty(back.grid[1]);
            Assert.Equal("c\n", back.words[0][1]);
            // Compared as milliseconds since the epoch because the parsed Calendar is a different
            // object from the one written.
            Assert.Equal(sample.when.GetTimeInMillis(), back.when.GetTimeInMillis());
            Assert.Equal(7L, back.inner.count);
            Assert.Null(back.missing);

            JsonObject tree = gson.ToJsonTree(sample).GetAsJsonObject();
            Assert.Equal(2, tree.GetAsJsonArray("grid").Get(0).GetAsJsonArray().Get(1).GetAsInt());
            Assert.Equal(58, new JsonParser().Parse(json).GetAsJsonObject().GetAsJsonObject("when").Get("second").GetAsInt());
            Assert.False(tree.Has("missing"));
            // The tree's ToString skips HTML escaping, so its text differs from the serializer's
            // output only in those two escapes.
            Assert.Equal(json.Replace("\\u003c", "<").Replace("\\u003e", ">"), tree.ToString());
            // An object node has no single number to return, so asking it for an int throws.
            Assert.Throws<NotSupportedException>(() => tree.GetAsInt());
        }

        [Fact]
        public void CalendarFieldArithmeticAcrossMonthEndAndZones()
        {
            Calendar c = Calendar.GetInstance(TimeZone.GetTimeZone("UTC"));
            // Clear zeroes the fields Set does not touch, such as milliseconds, so the results
            // below are exact.
            c.Clear();
            c.Set(2012, Calendar.JANUARY, 31, 10, 0, 0);
            // 31 January plus one month clamps to the last day of February, which is the 29th in
            // the leap year 2012.
            c.Add(Calendar.MONTH, 1);
            Assert.Equal(new[] { 2012, Calendar.FEBRUARY, 29 }, new[] { c.Get(Calendar.YEAR), c.Get(Calendar.MONTH), c.Get(Calendar.DATE) });
            Assert.Equal(29, c.GetActualMaximum(Calendar.DAY_OF_MONTH));
            c.Add(Calendar.DATE, 1);
            Assert.Equal(new[] { Calendar.MARCH, 1, Calendar.THURSDAY }, new[] { c.Get(Calendar.MONTH), c.Get(Calendar.DATE), c.Get(Calendar.DAY_OF_WEEK) });
            // Roll changes only the date and wraps within March, so 1 minus 1 gives the 31st and
            // the month stays the same.
            c.Roll(Calendar.DATE, -1);
            Assert.Equal(new[] { Calendar.MARCH, 31 }, new[] { c.Get(Calendar.MONTH), c.Get(Calendar.DATE) });
            // Rolling the month back by 3 from March wraps to December without carrying into the
            // year, giving 31 December 2012.
            c.Roll(Calendar.MONTH, -3);
            Assert.Equal(new[] { 2012, Calendar.DECEMBER, 31 }, new[] { c.Get(Calendar.YEAR), c.Get(Calendar.MONTH), c.Get(Calendar.DATE) });
            // Dec 31 2012 lies in week 1 of 2013 when weeks start on Sunday.
            Assert.Equal(1, c.Get(Calendar.WEEK_OF_YEAR));
            // The weekly winners' key of that day follows its week into 2013.
            Assert.Equal(201301, platform.model.entity.WeeklyWinner.GetYearAndWeek(c));
            // While lenient, day 32 of December overflows into 1 January 2013.
            c.Set(Calendar.DAY_OF_MONTH, 32);
            Assert.Equal(new[] { 2013, Calendar.JANUARY, 1 }, new[] { c.Get(Calendar.YEAR), c.Get(Calendar.MONTH), c.Get(Calendar.DATE) });
            c.SetLenient(false);
            // Month 12 lies outside 0 to 11; with leniency off the error is raised when the fields
            // are next read, not by Set.
            c.Set(Calendar.MONTH, 12);
            Assert.Throws<ArgumentException>(() => c.Get(Calendar.MONTH));

            // The night clocks go forward in Stockholm: a day keeps the wall-clock time, 24 hours do not.
            TimeZone stockholm = TimeZone.GetTimeZone("Europe/Stockholm");
            Calendar s = Calendar.GetInstance(stockholm);
            s.Clear();
            s.Set(2012, Calendar.MARCH, 24, 12, 0);
            long before = s.GetTimeInMillis();
            // The clone starts at the same instant, so the two ways of adding a day can be
            // compared.
            Calendar hours = (Calendar)s.Clone();
            s.Add(Calendar.DATE, 1);
            hours.Add(Calendar.HOUR_OF_DAY, 24);
            // The step into summer time removes an hour, so the same 12:00 on the next day is only
            // 23 hours later.
            Assert.Equal(23 * 3600000L, s.GetTimeInMillis() - before);
            Assert.Equal(new[] { 12, 13 }, new[] { s.Get(Calendar.HOUR_OF_DAY), hours.Get(Calendar.HOUR_OF_DAY) });
            Assert.Equal(3600000, s.Get(Calendar.DST_OFFSET));
            s.SetTimeZone(TimeZone.GetTimeZone("UTC"));
            // 12:00 in summer time, at UTC+2, is 10:00 UTC.
            Assert.Equal(10, s.Get(Calendar.HOUR_OF_DAY));
            Assert.True(hours.After(s));
        }

        [Fact]
        public void ZipIsWrittenAndReadBack()
        {
            var bytes = new MemoryStream();
            // The archive is written into memory and read back from a copy of its bytes.
            var zos = new ZipOutputStream(bytes);
            foreach (var name in new[] { "atlas.proto", "sprites.png" })
            {
                zos.PutNextEntry(new ZipEntry(name));
                zos.Write(Encoding.UTF8.GetBytes("data of " + name));
                zos.CloseEntry();
            }
            zos.Close();

            var zis = new ZipInputStream(new MemoryStream(bytes.ToArray()));
            var read = new Dictionary<string, string>();
            for (ZipEntry e; (e = zis.GetNextEntry()) != null;)
            {
                var content = new MemoryStream();
                // A 4-byte buffer is smaller than every entry, so each entry takes several reads.
                var buffer = new byte[4];
                // Read returns -1 at the end of the current entry, not at the end of the archive,
                // so the outer loop moves to the next entry.
                for (int n; (n = zis.Read(buffer, 0, buffer.Length)) != -1;) content.Write(buffer, 0, n);
                read[e.GetName()] = Encoding.UTF8.GetString(content.ToArray());
                // The entry's size is checked only once its data has been read to the end.
                Assert.Equal(content.Length, e.GetSize());
            }
            Assert.Equal("data of sprites.png", read["sprites.png"]);
            Assert.Equal(2, read.Count);
        }

        /// <summary>
        /// Records whether its timeout was already marked expired when it ran, then sets the event
        /// the test waits on.
        /// </summary>
        class Task : TimerTask
        {
            internal readonly ManualResetEventSlim ran = new ManualResetEventSlim();
            internal bool expiredWhenRun;
            public void Run(Timeout timeout) { expiredWhenRun = timeout.IsExpired(); ran.Set(); }
        }

        [Fact]
        public void WheelTimerRunsDueTasksAndSkipsCancelledOnes()
        {
            // Ticks of 10 ms on a wheel of 4 slots make one turn 40 ms, so the 60 ms and one-hour
            // delays need more than one turn.
            var timer = new HashedWheelTimer(10, TimeUnit.MILLISECONDS, 4);
            Task due = new Task(), cancelled = new Task();
            timer.NewTimeout(due, 60, TimeUnit.MILLISECONDS);
            // Cancel succeeds because the 20 ms task has not yet come due.
            Assert.True(timer.NewTimeout(cancelled, 20, TimeUnit.MILLISECONDS).Cancel());
            var waiting = timer.NewTimeout(new Task(), 1, TimeUnit.HOURS);
            Assert.True(due.ran.Wait(5000));
            Assert.True(due.expiredWhenRun);
            Assert.False(cancelled.ran.IsSet);
            // Stop returns the timeouts still pending; the run and the cancelled ones are not in
            // it, leaving only the one-hour task.
            Assert.Equal(new[] { waiting }, timer.Stop());
        }
    }
}
