/*
 * Tracks open channels by Id and writes the same bytes to all of them. A channel is added once and
 * removed automatically when its close future completes. A group write returns a
 * ChannelGroupFuture that waits on every per-channel promise within one shared deadline.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace io.netty.channel.group
{
    /// <summary>Completion handle for a group write (all() analog).</summary>
    public sealed class ChannelGroupFuture
    {
        private readonly List<io.netty.channel.ChannelFuture> futures;
        public ChannelGroupFuture(List<io.netty.channel.ChannelFuture> futures) { this.futures = futures; }

        /// <summary>
        /// All futures share a single deadline. With 1000 ms and a first future that takes 600 ms,
        /// the second future gets about 400 ms. Once the deadline has passed, each remaining future
        /// is only checked. The result tells completion, not success.
        /// </summary>
        public bool Await(long timeoutMillis)
        {
            var deadline = System.DateTime.UtcNow.AddMilliseconds(timeoutMillis);
            foreach (var future in futures)
            {
                double remaining = (deadline - System.DateTime.UtcNow).TotalMilliseconds;
                if (!future.Await((long)System.Math.Max(0, remaining))) return false;
            }
            return true;
        }
    }

    /// <summary>Thread-safe registry of channels with group-wide write.</summary>
    public sealed class DefaultChannelGroup : System.Collections.Generic.IEnumerable<io.netty.channel.Channel>
    {
        private readonly ConcurrentDictionary<long, io.netty.channel.Channel> channels =
            new ConcurrentDictionary<long, io.netty.channel.Channel>();

        public bool Add(io.netty.channel.Channel channel)
        {
            // A second channel with the same Id is refused, and no extra close listener is
            // registered for it.
            bool added = channels.TryAdd(channel.Id, channel);
            if (added)
                channel.CloseFuture().AddListener(f => { io.netty.channel.Channel removed; channels.TryRemove(channel.Id, out removed); });
            return added;
        }

        public bool Remove(io.netty.channel.Channel channel)
        {
            io.netty.channel.Channel removed;
            return channels.TryRemove(channel.Id, out removed);
        }

        public int Size() { return channels.Count; }

        public ChannelGroupFuture Write(byte[] data)
        {
            var futures = new System.Collections.Generic.List<io.netty.channel.ChannelFuture>();
            // Each open channel queues the same byte array, so callers must not modify it after
            // calling Write.
            foreach (var channel in channels.Values) futures.Add(channel.WriteAndFlush(data));
            return new ChannelGroupFuture(futures);
        }

        public System.Collections.Generic.IEnumerator<io.netty.channel.Channel> GetEnumerator()
        {
            // ConcurrentDictionary.Values returns a snapshot, so the enumeration ignores later
            // adds and removes.
            return channels.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
