/*
 * Declares channel, future, HTTP handler and timer contracts. Writing, closing and disconnecting a
 * channel return a future. The future can be polled, awaited with a timeout in milliseconds, or
 * given a listener. A timer schedules a task that receives its own timeout handle, and Stop
 * returns a collection of timeouts.
 */
using System;
using System.Collections.Generic;

namespace io.netty.channel
{
    public interface Channel
    {
        long Id { get; }
        bool IsActive();
        ChannelFuture WriteAndFlush(byte[] data);
        ChannelFuture Close();
        ChannelFuture Disconnect();
        System.Net.EndPoint RemoteAddress();
        ChannelFuture CloseFuture();
    }

    public interface ChannelFuture
    {
        Channel Channel();
        bool IsDone();
        bool IsSuccess();
        bool Await(long timeoutMillis);
        ChannelFuture AddListener(Action<ChannelFuture> listener);
    }
}

namespace io.netty.handler.codec.http
{
    public interface IHttpHandler
    {
        void ChannelRead(HttpChannel ctx, HttpRequest request);
        void ExceptionCaught(HttpChannel ctx, Exception cause);
    }
}

namespace io.netty.util
{
    public interface Timeout
    {
        Timer Timer();
        TimerTask Task();
        bool IsExpired();
        bool IsCancelled();
        bool Cancel();
    }

    public interface Timer
    {
        Timeout NewTimeout(TimerTask task, long delay, java.util.concurrent.TimeUnit unit);
        ICollection<Timeout> Stop();
    }

    public interface TimerTask
    {
        void Run(Timeout timeout);
    }
}
