/*
 * Wraps an accepted socket for HTTP replies: Write sends the encoded response head and then the
 * body, and Close shuts the socket down only once, however often it is called, which IsActive
 * reflects.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace io.netty.handler.codec.http {
    /// <summary>The HTTP channel: a synchronous head-and-content write and
    /// a one-time close.</summary>
    public sealed class HttpChannel {
        private readonly Socket socket;
        private int closed;

        public HttpChannel(Socket socket) { this.socket = socket; }

        public bool IsActive() { return Thread.VolatileRead(ref closed) == 0; }

        public EndPoint RemoteAddress() { return socket.RemoteEndPoint; }

        public void Write(HttpResponse response, byte[] content) {
            var head = response.EncodeHead();
            socket.Send(head);
            if (content != null && content.Length != 0) {
                int sent = 0;
                while (sent < content.Length)
                    sent += socket.Send(content, sent, content.Length - sent, SocketFlags.None);
            }
        }

        public void Close() {
            // Exchange lets exactly one caller close; shutdown errors are ignored so the socket is
            // still closed.
            if (Interlocked.Exchange(ref closed, 1) == 0) {
                try { socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                socket.Close();
            }
        }

        public override string ToString() { return "[http " + socket.RemoteEndPoint + "]"; }
    }
}
