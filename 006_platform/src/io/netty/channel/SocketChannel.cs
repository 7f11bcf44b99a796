/*
 * Sends bytes on a connected socket as a Channel. WriteAndFlush queues the bytes with a promise,
 * and the channel's own writer thread sends them in queue order, then completes each promise.
 * Close runs once: it stops the queue from taking new writes, and a separate thread waits up to
 * two seconds for the queue to empty before shutting down the socket and completing the close
 * future.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;

namespace io.netty.channel
{
    /// <summary>
    /// The server's Channel operations, implemented over a connected socket.
    /// A single writer thread drains an ordered queue so concurrent writers
    /// never interleave bytes on the wire (Netty's EventLoop equivalent).
    /// </summary>
    public sealed class SocketChannel : io.netty.channel.Channel
    {
        /// <summary>
        /// Shared by every instance. Interlocked.Increment gives each channel a distinct id
        /// starting at 1.
        /// </summary>
        private static long nextId;

        private readonly Socket socket;
        private readonly System.Net.EndPoint remote;
        private readonly long id;
        private readonly BlockingCollection<System.Collections.Generic.KeyValuePair<byte[], DefaultChannelPromise>> outbound =
            new BlockingCollection<System.Collections.Generic.KeyValuePair<byte[], DefaultChannelPromise>>();
        private readonly DefaultChannelPromise closeFuture;
        /// <summary>
        /// 0 while open and 1 once Close has run. It is only changed through Interlocked.Exchange.
        /// </summary>
        private int closed;

        public SocketChannel(Socket socket)
        {
            this.socket = socket;
            // The endpoint is captured here so that ToString keeps working after the socket is
            // closed.
            remote = socket.RemoteEndPoint;
            id = Interlocked.Increment(ref nextId);
            closeFuture = new DefaultChannelPromise(this);
            // One background thread per channel. It ends when the queue is marked complete and
            // empty.
            var writer = new Thread(WriteLoop) { IsBackground = true, Name = "channel-writer-" + id };
            writer.Start();
        }

        public System.Net.Sockets.Socket Socket { get { return socket; } }
        public long Id { get { return id; } }
        public bool IsActive() { return Volatile.Read(ref closed) == 0; }
        public System.Net.EndPoint RemoteAddress() { return remote; }
        public io.netty.channel.ChannelFuture CloseFuture() { return closeFuture; }

        public io.netty.channel.ChannelFuture WriteAndFlush(byte[] data)
        {
            var promise = new DefaultChannelPromise(this);
            // Writes after close fail at once, without being queued.
            if (!IsActive())
            {
                promise.Complete(false);
                return promise;
            }
            try
            {
                outbound.Add(new System.Collections.Generic.KeyValuePair<byte[], DefaultChannelPromise>(data, promise));
            }
            catch (InvalidOperationException)
            {
                promise.Complete(false);
            }
            return promise;
        }

        private void WriteLoop()
        {
            try
            {
                foreach (var item in outbound.GetConsumingEnumerable())
                {
                    bool ok = false;
                    try
                    {
                        int offset = 0;
                        // Send may write fewer bytes than asked, so it repeats until the whole
                        // array has been sent.
                        while (offset < item.Key.Length)
                            offset += socket.Send(item.Key, offset, item.Key.Length - offset, SocketFlags.None);
                        ok = true;
                    }
                    catch (Exception)
                    {
                        // A send error closes the channel. Items still queued are dequeued
                        // afterwards and their promises completed.
                        Close();
                    }
                    item.Value.Complete(ok);
                }
            }
            catch (ObjectDisposedException) { }
        }

        public io.netty.channel.ChannelFuture Close()
        {
            if (Interlocked.Exchange(ref closed, 1) == 0)
            {
                outbound.CompleteAdding();
                var closer = new System.Threading.Thread(() =>
                {
                    // Drain pending writes, then close — bounded wait.
                    SpinWait.SpinUntil(() => outbound.Count == 0, 2000);
                    try { socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                    socket.Close();
                    closeFuture.Complete(true);
                })
                { IsBackground = true };
                closer.Start();
            }
            return closeFuture;
        }

        public io.netty.channel.ChannelFuture Disconnect() { return Close(); }
        /// <summary>
        /// The id is shown as eight lower-case hex digits, so id 26 gives 0x0000001a.
        /// </summary>
        public override string ToString() { return "[id: 0x" + id.ToString("x8") + ", " + remote + "]"; }
    }
}
