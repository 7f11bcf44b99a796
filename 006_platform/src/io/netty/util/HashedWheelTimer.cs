/*
 * Runs tasks after a delay, rounded up to whole ticks of a fixed length. NewTimeout can be called
 * from any thread: it starts the worker thread once and puts each timeout on a concurrent queue.
 * Only the worker moves queued timeouts into the slot lists, so those lists are used by that one
 * thread. Each pass, the worker sleeps to the end of the current tick, files the queued timeouts,
 * then walks the current slot: it drops cancelled entries, counts down rounds and runs the tasks
 * that are due. Cancel and expiry both change the state through one compare-and-swap, so a task
 * runs at most once and never after a successful Cancel. Stop ends the loop, waits for the worker
 * and hands back the timeouts still waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using java.util.concurrent;

namespace io.netty.util
{
    /// <summary>
    /// A timer that checks its timeouts once per tick: each timeout waits in the wheel slot of the
    /// tick it falls due in, with the number of whole turns still to go. One background thread,
    /// started by the first NewTimeout, turns the wheel and runs the tasks that fall due; a task is
    /// marked expired before it runs.
    /// </summary>
    public sealed class HashedWheelTimer : Timer
    {
        /// <summary>
        /// Deadline is in milliseconds counted from the timer's start time; the worker sets rounds
        /// when it files the timeout and lowers it by one each time the slot comes round without
        /// the timeout falling due.
        /// </summary>
        private sealed class HashedTimeout : Timeout
        {
            internal readonly HashedWheelTimer timer;
            internal readonly TimerTask task;
            internal readonly long deadline;
            internal long rounds;
            // 0 waiting, 1 cancelled, 2 expired
            internal int state;

            internal HashedTimeout(HashedWheelTimer timer, TimerTask task, long deadline) { this.timer = timer; this.task = task; this.deadline = deadline; }

            public Timer Timer() { return timer; }
            public TimerTask Task() { return task; }
            public bool IsExpired() { return state == 2; }
            public bool IsCancelled() { return state == 1; }
            /// <summary>
            /// Succeeds only from the waiting state, so it returns false once the task has expired
            /// or was already cancelled; the worker later drops the cancelled entry from the queue
            /// or its slot.
            /// </summary>
            public bool Cancel() { return Interlocked.CompareExchange(ref state, 1, 0) == 0; }
        }

        private readonly long tickMillis;
        /// <summary>
        /// The length is a power of two, so tick &amp; mask picks a slot without a division.
        /// </summary>
        private readonly List<HashedTimeout>[] wheel;
        private readonly ConcurrentQueue<HashedTimeout> pending = new ConcurrentQueue<HashedTimeout>();
        private readonly object startLock = new object();
        /// <summary>
        /// Deadlines and tick ends are both measured from construction, so the first tick ends
        /// tickMillis after the constructor ran, even if the worker starts later.
        /// </summary>
        private readonly long startTime = Environment.TickCount64;
        private Thread worker;
        private volatile bool stopped;
        /// <summary>
        /// Read and written only by the worker thread.
        /// </summary>
        private long tick;

        public HashedWheelTimer(long tickDuration, TimeUnit unit, int ticksPerWheel)
        {
            if (tickDuration <= 0 || ticksPerWheel <= 0) throw new ArgumentException("tickDuration and ticksPerWheel must be positive");
            // A duration that converts to 0 ms becomes 1 ms, so ticks keep advancing and the
            // divisions by tickMillis stay defined.
            tickMillis = Math.Max(1, unit.ToMillis(tickDuration));
            // Rounds ticksPerWheel up to a power of two: 5 becomes 8, and 8 stays 8.
            int size = 1;
            while (size < ticksPerWheel) size <<= 1;
            wheel = new List<HashedTimeout>[size];
            for (int i = 0; i < size; i++) wheel[i] = new List<HashedTimeout>();
        }

        public Timeout NewTimeout(TimerTask task, long delay, TimeUnit unit)
        {
            if (task == null) throw new ArgumentNullException("task");
            lock (startLock)
            {
                if (stopped) throw new InvalidOperationException("cannot be started once stopped");
                if (worker == null)
                {
                    worker = new Thread(Run) { IsBackground = true, Name = "HashedWheelTimer" };
                    worker.Start();
                }
            }
            // A negative delay counts as 0, which files the timeout in the tick being processed.
            var timeout = new HashedTimeout(this, task, Elapsed() + Math.Max(0, unit.ToMillis(delay)));
            pending.Enqueue(timeout);
            return timeout;
        }

        private long Elapsed() { return Environment.TickCount64 - startTime; }

        private void Run()
        {
            int mask = wheel.Length - 1;
            while (!stopped)
            {
                // Time left until the current tick ends: with 100 ms ticks, tick 3 ends at 400 ms;
                // at 370 ms elapsed the worker sleeps 30 ms. When it has fallen behind, wait is
                // not positive and the ticks are caught up one by one.
                long wait = (tick + 1) * tickMillis - Elapsed();
                if (wait > 0) Thread.Sleep((int)Math.Min(wait, int.MaxValue));
                if (stopped) break;
                // A timeout falls due in the tick whose end passes its deadline.
                while (pending.TryDequeue(out var t))
                {
                    if (t.state != 0) continue;
                    // With 100 ms ticks, a deadline of 1234 gives tick 12, which ends at 1300. A
                    // deadline already past maps to the current tick, so that timeout runs in this
                    // pass.
                    long due = Math.Max(t.deadline / tickMillis, tick);
                    // Example with 8 slots at tick 3 and due 20: rounds is 17 / 8 = 2 and the slot
                    // is 20 & 7 = 4. At ticks 4 and 12 rounds drops to 1 and then 0, and the task
                    // runs at tick 20.
                    t.rounds = (due - tick) / wheel.Length;
                    wheel[due & mask].Add(t);
                }
                var slot = wheel[tick & mask];
                // The loop walks backwards, so RemoveAt never shifts an entry that has not yet
                // been visited.
                for (int i = slot.Count - 1; i >= 0; i--)
                {
                    var t = slot[i];
                    if (t.state == 1) { slot.RemoveAt(i); continue; }
                    if (t.rounds > 0) { t.rounds--; continue; }
                    slot.RemoveAt(i);
                    // If a Cancel won the race after the state check above, this exchange fails
                    // and the task is skipped.
                    if (Interlocked.CompareExchange(ref t.state, 2, 0) != 0) continue;
                    // Tasks run on the worker thread, so a slow task delays all later ticks; an
                    // exception is logged and the loop carries on.
                    try { t.task.Run(t); }
                    catch (Exception e) { Console.Error.WriteLine("An exception was thrown by a TimerTask: " + e); }
                }
                tick++;
            }
        }

        /// <summary>Stops the thread and returns the timeouts that never ran.</summary>
        public ICollection<Timeout> Stop()
        {
            // Setting the flag under startLock means no NewTimeout can start a worker once Stop
            // has begun.
            lock (startLock) stopped = true;
            // The join is skipped when Stop is called from a task on the worker itself, because
            // that thread would otherwise wait on itself forever.
            if (worker != null && worker != Thread.CurrentThread) worker.Join();
            var left = new List<Timeout>();
            // Cancelled and expired timeouts are left out; timeouts still in the queue were never
            // filed and are gathered next.
            foreach (var slot in wheel) foreach (var t in slot) if (t.state == 0) left.Add(t);
            while (pending.TryDequeue(out var t)) if (t.state == 0) left.Add(t);
            return left;
        }
    }
}
