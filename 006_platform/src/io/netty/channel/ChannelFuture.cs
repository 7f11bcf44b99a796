/*
 * Provides the write and close promise used by the channel classes, together with a ready-made
 * listener that closes a future's channel. A promise completes once, with success or failure.
 * Listeners added before completion run on the completing thread, and those added afterwards run
 * at once on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace io.netty.channel
{
    public static class ChannelFutureListener
    {
        /// <summary>
        /// Closes the channel whatever the outcome, for example after the last response write.
        /// </summary>
        public static readonly Action<ChannelFuture> CLOSE = f => f.Channel().Close();
    }

    /// <summary>A completable future with listeners, used as the write promise.</summary>
    public sealed class DefaultChannelPromise : ChannelFuture
    {
        private readonly Channel channel;
        private readonly ManualResetEventSlim done = new ManualResetEventSlim(false);
        private readonly List<Action<ChannelFuture>> listeners = new List<Action<ChannelFuture>>();
        private bool success;

        public DefaultChannelPromise(Channel channel) { this.channel = channel; }

        public static DefaultChannelPromise Completed(Channel channel, bool success)
        {
            var promise = new DefaultChannelPromise(channel);
            promise.Complete(success);
            return promise;
        }

        public Channel Channel() { return channel; }
        public bool IsDone() { return done.IsSet; }
        /// <summary>
        /// False while the promise is still pending, even though success defaults to false.
        /// </summary>
        public bool IsSuccess() { return done.IsSet && success; }

        public bool Await(long timeoutMillis)
        {
            // A negative timeout is clamped to 0, which checks completion without waiting.
            return done.Wait(TimeSpan.FromMilliseconds(Math.Max(0, timeoutMillis)));
        }

        public void Complete(bool ok)
        {
            Action<ChannelFuture>[] pending;
            // Completing and registering under the same lock ensures each listener runs exactly
            // once. Only the first Complete takes effect, and later calls return without changing
            // success.
            lock (listeners)
            {
                if (done.IsSet) return;
                success = ok;
                done.Set();
                pending = listeners.ToArray();
                listeners.Clear();
            }
            // Listeners run outside the lock, so a listener can add further listeners or complete
            // other promises without deadlocking here.
            foreach (var listener in pending) RunListener(listener);
        }

        public ChannelFuture AddListener(Action<ChannelFuture> listener)
        {
            lock (listeners)
            {
                if (!done.IsSet)
                {
                    listeners.Add(listener);
                    return this;
                }
            }
            // The promise is already done, so the listener runs immediately on this thread.
            RunListener(listener);
            return this;
        }

        private void RunListener(Action<ChannelFuture> l)
        {
            // A throwing listener is logged rather than rethrown, so the listeners after it still
            // run.
            try { l(this); }
            catch (Exception t) { org.slf4j.LoggerFactory.GetLogger("netty").Warn("A future listener threw", t); }
        }
    }
}
