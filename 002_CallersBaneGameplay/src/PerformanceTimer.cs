/*
 * Collects nested timing measurements for each thread and merges them into a text report. Each
 * thread gets its own Timer holding a stack of PerformanceInfo nodes. Start pushes a named child
 * of the current node and Stop pops and stops it, so calls must be paired and nested on the same
 * thread. ToString walks every thread's tree, sums the data by dotted path such as "a.b", and
 * prints one line per path in ordinal order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace CallersBane.Gameplay
{
    public class PerformanceTimer
    {
        private string _reportText;
        private readonly ConcurrentDictionary<int, Timer> _timers = new ConcurrentDictionary<int, Timer>();
        private readonly Dictionary<string, PerformanceInfo.Data> _total = new Dictionary<string, PerformanceInfo.Data>();

        private sealed class Timer
        {
            private PerformanceInfo _root;
            private int _indent;
            private readonly Stack<PerformanceInfo> _stack = new Stack<PerformanceInfo>();

            public Timer()
            {
                Reset();
            }

            public void Start(string name)
            {
                // An existing child with the same name is reused, so repeated runs of a section
                // accumulate in one node.
                var top = _stack.Peek();
                var child = top.GetChild(name);

                if (child == null)
                {
                    child = new PerformanceInfo(name, _indent);
                    top.AddChild(child);
                }

                _stack.Push(child);
                _indent++;
                child.Start(Stopwatch.GetTimestamp());
            }

            public void Stop()
            {
                // The timestamp is taken before any other work, so the stack handling is not
                // counted in the measured time.
                var time = Stopwatch.GetTimestamp();
                if (_stack.Count == 0)
                    return;

                _stack.Pop().Stop(time);
                _indent--;
            }
            
            public void Reset()
            {
                _root = new PerformanceInfo("_root_", 0);
                _stack.Clear();
                _stack.Push(_root);
                _indent = 0;
            }

            public PerformanceInfo Root()
            {
                return _root;
            }
        }

        public void Start(string name)
        {
            GetTimer().Start(name);
        }

        public void Stop()
        {
            GetTimer().Stop();
        }

        public void Reset()
        {
            GetTimer().Reset();
        }

        private Timer GetTimer()
        {
            // Timers are keyed by managed thread id, so each thread works on its own Timer;
            // GetOrAdd handles concurrent creation.
            return _timers.GetOrAdd(Thread.CurrentThread.ManagedThreadId, _ => new Timer());
        }

        public override string ToString()
        {
            // The lock serializes reports because _reportText and _total are shared instance
            // fields.
            lock (this)
            {
                _reportText = "";
                Sum();
                _Report2();
                return _reportText;
            }
        }

        private void Sum()
        {
            _total.Clear();

            foreach (var f in _timers)
            {
                _AddInfos(f.Value.Root(), "");    
            }
        }

        private void _AddInfos(PerformanceInfo current, string path)
        {
            var children = current.GetChildren();
            foreach (var child in children)
            {
                // For example, a root child "turn" with its own child "ai" gives the keys "turn"
                // and "turn.ai". The same path reached on different threads sums into one entry.
                var childPath = path + child.GetName();
                PerformanceInfo.Data data;
                if (!_total.TryGetValue(childPath, out data))
                {
                    _total[childPath] = data = new PerformanceInfo.Data();
                }
                
                data.Add(child.data);
                _AddInfos(child, childPath + ".");
            }
        }


        private void _Report2()
        {
            var keys = _total.Keys.ToList();
            keys.Sort(StringComparer.Ordinal);

            foreach (var key in keys)
            {
                var data = _total[key];
                // Each line is the key passed through AiUtil.SpaceTo with 80, then the summed
                // data, then a newline.
                _reportText += AiUtil.SpaceTo(key, 80) + data + "\n";
            }
        }
    }
}
