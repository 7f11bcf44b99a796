/*
 * Static AI logger: text goes to the Sink delegate only when Sink is set, AiVars logging is on and
 * the matching level flag is set, and fine messages get an indent-and-name prefix from Format.
 * Performance calls forward to a per-thread PerformanceTimer and do nothing unless
 * logPerformanceEnabled is also true. The indent and name are plain static fields shared by every
 * thread, so SetIndent and SetName affect all later fine messages.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace CallersBane.Gameplay
{
    using System;
    public static class AiLog
    {
        private static int indent;
        private static string name = "";
        public static bool logPerformanceEnabled = false;
        public static bool logDebugEnabled = false;
        public static bool logFineEnabled = true;

        /// <summary>
        /// Each thread gets its own timer, created lazily by GetTimer.
        /// </summary>
        [ThreadStatic] private static PerformanceTimer timer;

        public static Action<string> Sink;

        public static void Start(string name)
        {
            if (!AiVars.LoggingEnabled() || !logPerformanceEnabled)
            {
                return;
            }

            GetTimer().Start(name);
        }

        public static void Stop()
        {
            if (!AiVars.LoggingEnabled() || !logPerformanceEnabled)
            {
                return;
            }

            GetTimer().Stop();
        }

        public static void DumpPerformance()
        {
            if (!AiVars.LoggingEnabled() || !logPerformanceEnabled)
            {
                return;
            }

            // Goes through Fine, so the dump also needs Sink set and logFineEnabled true.
            Fine("\n" + GetTimer());
        }

        public static void Debug(string s)
        {
            if (Sink == null || !AiVars.LoggingEnabled() || !logDebugEnabled)
            {
                return;
            }

            Sink(s);
        }

        public static PerformanceTimer GetTimer()
        {
            return timer ?? (timer = new PerformanceTimer());
        }

        public static void SetIndent(int i)
        {
            indent = i;
        }

        public static void SetName(string name)
        {
            AiLog.name = name;
        }

        public static void Fine(string s)
        {
            if (Sink == null || !AiVars.LoggingEnabled() || !logFineEnabled)
            {
                return;
            }

            Sink(Format(s));
        }

        public static void FineCards(string info, List<Card> cards)
        {
            if (Sink == null || !AiVars.LoggingEnabled() || !logFineEnabled)
            {
                return;
            }

            // The card list is joined first, each card followed by a comma (so there is a trailing
            // comma), then Fine adds the usual prefix.
            Fine(Format(info, cards));
        }

        private static string Format(string info, List<Card> cards)
        {
            var sb = new StringBuilder();
            sb.Append(info);
            foreach (Card c in cards)
            {
                sb.Append(c);
                sb.Append(",");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Example: with indent 2 and name "bot", Format("x") gives "2: " followed by four spaces
        /// and then "bot: x".
        /// </summary>
        private static string Format(string s)
        {
            var sb = new StringBuilder();
            sb.Append(indent);
            sb.Append(": ");
            for (int i = 0; i < indent * 2; i++)
            {
                sb.Append(" ");
            }

            sb.Append(name);
            sb.Append(": ");
            sb.Append(s);
            return sb.ToString();
        }

        public static void ResetPerf()
        {
        }

        public static long CurrentTimeMillis()
        {
            // Milliseconds counted from DateTime's zero point rather than the Unix epoch, so the
            // values suit measuring the difference between two calls.
            return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        }
    }
}
