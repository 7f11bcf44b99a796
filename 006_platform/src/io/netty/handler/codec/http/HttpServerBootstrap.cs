/*
 * Runs a blocking HTTP/1.1 server. Bind opens the listener and starts an accept thread. Each
 * accepted socket gets a fresh handler from the factory and its own thread, and open counts live
 * connections so that any beyond MaxConnections are closed at once. Serve parses requests one
 * after another from the socket's stream and hands each to the handler until the peer stops
 * sending, the channel becomes inactive or a frame is too long. Stop sets the flag and stops the
 * listener, which makes the blocked accept throw so the loop exits.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace io.netty.handler.codec.http
{
    /// <summary>
    /// Pipelined threaded HTTP/1.1 server. One thread per connection reads
    /// requests off the socket's NetworkStream and dispatches them to the
    /// connection's handler.
    /// </summary>
    public sealed class HttpServerBootstrap
    {
        private readonly System.Func<IHttpHandler> handlerFactory;
        private readonly int maxContentLength;
        private System.Net.Sockets.TcpListener listener;
        private volatile bool stopping;
        private int open;
        /// <summary>
        /// Read on every accept, so a change affects only connections accepted afterwards.
        /// </summary>
        public int MaxConnections { get; set; } = 200;

        public HttpServerBootstrap(System.Func<IHttpHandler> handlerFactory, int maxContentLength)
        {
            this.handlerFactory = handlerFactory;
            this.maxContentLength = maxContentLength;
        }

        /// <summary>
        /// Valid only after Bind. With port 0, this is where the port actually assigned can be
        /// read.
        /// </summary>
        public System.Net.IPEndPoint LocalEndPoint { get { return (System.Net.IPEndPoint)listener.LocalEndpoint; } }

        public HttpServerBootstrap Bind(System.Net.IPAddress address, int port)
        {
            listener = new System.Net.Sockets.TcpListener(address, port);
            // The option is set before Start, where it takes effect for the bind.
            listener.Server.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
            listener.Start();
            var accept = new System.Threading.Thread(AcceptLoop) { IsBackground = true, Name = "http-accept-" + port };
            accept.Start();
            return this;
        }

        public void Stop()
        {
            stopping = true;
            listener?.Stop();
        }

        private void AcceptLoop()
        {
            while (!stopping)
            {
                System.Net.Sockets.Socket socket;
                try
                {
                    socket = listener.AcceptSocket();
                }
                catch (System.Exception)
                {
                    // Outside shutdown, an accept error is skipped and the loop keeps accepting.
                    if (stopping) break;
                    continue;
                }
                // The counter is raised first and then compared. With the limit at 200, the 201st
                // connection raises it to 201, is rejected, and the count is put back to 200.
                if (System.Threading.Interlocked.Increment(ref open) > MaxConnections)
                {
                    System.Threading.Interlocked.Decrement(ref open);
                    socket.Close();
                    continue;
                }
                IHttpHandler handler;
                try
                {
                    // If the factory or the thread start throws, the slot is released and the
                    // socket is closed so that the count stays correct.
                    handler = handlerFactory();
                    var thread = new System.Threading.Thread(() =>
                    {
                        try { Serve(socket, handler); }
                        finally { System.Threading.Interlocked.Decrement(ref open); }
                    })
                    { IsBackground = true, Name = "http-" + socket.RemoteEndPoint };
                    thread.Start();
                }
                catch (System.Exception)
                {
                    System.Threading.Interlocked.Decrement(ref open);
                    socket.Close();
                }
            }
        }

        private void Serve(System.Net.Sockets.Socket socket, IHttpHandler handler)
        {
            var channel = new HttpChannel(socket);
            // The stream does not own the socket, so the socket is released by channel.Close in
            // the finally block.
            var stream = new System.Net.Sockets.NetworkStream(socket, false);
            try
            {
                // A handler that closes the channel ends the loop after the current request.
                while (channel.IsActive())
                {
                    HttpRequest request;
                    try { request = ReadRequest(stream); }
                    catch (TooLongFrameException cause)
                    {
                        // An oversized line or body is reported to the handler, and the connection
                        // then ends, because the rest of the stream can no longer be parsed.
                        handler.ExceptionCaught(channel, cause);
                        break;
                    }
                    // Null means the stream ended before a complete request was read.
                    if (request == null) break;
                    // A handler exception is reported through ExceptionCaught, and the connection
                    // goes on to the next request.
                    try { handler.ChannelRead(channel, request); }
                    catch (System.Exception cause) { handler.ExceptionCaught(channel, cause); }
                }
            }
            catch (System.Exception)
            {
                // Connection reset / closed mid-request.
            }
            finally
            {
                channel.Close();
            }
        }

        private HttpRequest ReadRequest(System.IO.Stream stream)
        {
            string line;
            // Skip blank lines between pipelined requests.
            while ((line = ReadLine(stream)) != null && line.Length == 0) { }
            if (line == null) return null;

            // Fields are split on single spaces. "GET /a HTTP/1.1" gives three parts, a line
            // holding only a method defaults the URI to "/" and the version to "HTTP/1.0".
            string[] requestLine = line.Split(' ');
            var request = new HttpRequest
            {
                Method = HttpMethod.ValueOf(requestLine[0]),
                Uri = requestLine.Length > 1 ? requestLine[1] : "/",
                ProtocolVersion = requestLine.Length > 2 ? requestLine[2] : "HTTP/1.0"
            };
            string header;
            while ((header = ReadLine(stream)) != null && header.Length > 0)
            {
                int colon = header.IndexOf(':');
                // Names and values are trimmed. A repeated header keeps its last value, and lines
                // without a colon, or that start with one, are ignored.
                if (colon > 0) request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
            }

            string lengthHeader;
            long length;
            // A missing, unparsable, zero or negative length means no body is read.
            if (request.Headers.TryGetValue("Content-Length", out lengthHeader) && long.TryParse(lengthHeader, out length) && length > 0)
            {
                // The check comes before allocation, so an oversized length never allocates a
                // buffer.
                if (length > maxContentLength)
                    throw new TooLongFrameException("HTTP content length exceeded " + maxContentLength + " bytes.");
                byte[] body = new byte[length];
                int read = 0;
                while (read < length)
                {
                    // The cast cannot overflow, because length is at most maxContentLength, which
                    // is an int.
                    int n = stream.Read(body, read, (int)length - read);
                    // If the stream ends mid-body, the partial request is dropped and Serve stops.
                    if (n <= 0) return null;
                    read += n;
                }
                request.Content = body;
            }
            return request;
        }

        private static string ReadLine(System.IO.Stream stream)
        {
            var bytes = new List<byte>();
            int value;
            while ((value = stream.ReadByte()) >= 0)
            {
                // LF ends the line, and CR is dropped wherever it appears. The line is decoded as
                // UTF-8, and a bare LF returns "", which the caller treats as a blank line rather
                // than end of stream.
                if (value == '\n') return Encoding.UTF8.GetString(bytes.ToArray());
                if (value != '\r') bytes.Add((byte)value);
                // Throws once more than 8 * 1024 = 8192 bytes, not counting CRs, have gathered
                // without an LF.
                if (bytes.Count > 8 * 1024) throw new TooLongFrameException("An HTTP line is larger than 4096 bytes.");
            }
            // At end of stream, a partial line is still returned, and null is returned only when
            // nothing was read.
            return bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
