/*
 * A tree node for timing statistics: each node has a name, a depth used for display, children
 * keyed by name, and a Data record of elapsed times. Start records a start time, Stop adds the
 * elapsed span to Data, and ToString prints one aligned row; Data treats all times as Stopwatch
 * ticks when converting to milliseconds.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CallersBane.Gameplay
{
    using System;
    public class PerformanceInfo
    {
        private readonly string _name;
        private readonly int _indent;
        private readonly Dictionary<string, PerformanceInfo> _children = new Dictionary<string, PerformanceInfo>();
        public Data data = new Data();
        /// <summary>
        /// -1 means no measurement is in progress; Stop expects a matching Start before it.
        /// </summary>
        private long _startTime = -1;

        public PerformanceInfo(string name, int indent)
        {
            _name = name;
            _indent = indent;
        }

        public void Start(long time)
        {
            _startTime = time;
        }

        public void Stop(long time)
        {
            data.Add(time - _startTime);
            _startTime = -1;
        }

        public string GetName()
        {
            return _name;
        }

        public PerformanceInfo GetChild(string name)
        {
            return _children.TryGetValue(name, out var ch) ? ch : null;
        }

        public void AddChild(PerformanceInfo child)
        {
            // A child with the same name is replaced.
            _children[child.GetName()] = child;
        }

        public ICollection<PerformanceInfo> GetChildren()
        {
            return _children.Values;
        }

        public int GetDepth()
        {
            return _indent;
        }

        public List<PerformanceInfo> GetSortedChildren()
        {
            // Largest total time first.
            return _children.Values.OrderByDescending(c => c.data.GetTotalMs()).ToList();
        }

        public override string ToString()
        {
            // Depth is shown as that many dashes before the name, padded to 40 characters.
            return AiUtil.SpaceTo(new string('-', _indent) + _name, 40) + data;
        }

        public class Data
        {
            private long _totalTicks;
            private long _calls;
            private long _maxTicks;
            private long _lastTicks;

            private static double Ms(long ticks)
            {
                // Example: at a frequency of 1,000,000 ticks per second, 2,500 ticks are 2.5 ms.
                return ticks * 1000.0 / Stopwatch.Frequency;
            }

            public void Add(long time)
            {
                _lastTicks = time;
                _maxTicks = Math.Max(_maxTicks, _lastTicks);
                _totalTicks += _lastTicks;
                _calls++;
            }

            public void Add(Data data)
            {
                _totalTicks += data._totalTicks;
                _calls += data._calls;
                _maxTicks = Math.Max(_maxTicks, data._maxTicks);
                // Merging keeps the larger max and takes the other record's last sample.
                _lastTicks = data._lastTicks;
            }

            public double GetTotalMs()
            {
                return Ms(_totalTicks);
            }

            public double GetAvgMs()
            {
                // Average per call, rounded to 4 decimals.
                return AiUtil.RoundDecimal(Ms(_totalTicks) / _calls, 4);
            }

            public double GetMaxMs()
            {
                return AiUtil.RoundDecimal(Ms(_maxTicks), 4);
            }

            public override string ToString()
            {
                // Each field is padded so the next starts at a fixed width within this text: calls
                // after 65 characters, average after 80, max after 100 and last after 120.
                return AiUtil.SpaceTo(
                           AiUtil.SpaceTo(
                               AiUtil.SpaceTo(AiUtil.SpaceTo("Tot ms: " + AiUtil.RoundDecimal(Ms(_totalTicks), 4), 65) +
                                              "Calls: " + _calls, 80) + "Avg ms: " + GetAvgMs(), 100) + "Max ms: " +
                           GetMaxMs(), 120) + "Last ms: " + AiUtil.RoundDecimal(Ms(_lastTicks), 4);
            }
        }
    }
}
