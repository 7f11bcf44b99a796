/*
 * Implements a small thread-per-connection TCP server with Netty-style types. ServerBootstrap
 * accepts sockets on a background thread, caps how many are open, and runs each connection on its
 * own thread through a Pipeline made of an optional frame decoder, a charset and a handler. Each
 * received chunk is split into ByteBuf frames, decoded to strings and passed to the handler;
 * handler and decode exceptions go to ExceptionCaught and are logged if that throws too. A
 * per-connection timer raises a reader-idle event once per quiet stretch. ByteBuf keeps absolute
 * reader and writer indices over an array whose front is reclaimed lazily, and the HTTP types
 * model requests and encode response heads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using io.netty.buffer;
using io.netty.channel;
using io.netty.handler.codec;
using org.slf4j;

namespace io.netty.buffer {
    /// <summary>A reader/writer-indexed byte buffer over a plain in-memory
    /// array. Indices are absolute, as in Netty; ReadBytes hands out a copy
    /// rather than a retained slice.</summary>
    public sealed class ByteBuf {
        /// <summary>
        /// Backing storage; the byte-array constructor uses the given array itself, so later
        /// changes to that array show through the buffer.
        /// </summary>
        private byte[] data;

        /// <summary>The index of the byte buffer's start in data.</summary>
        private int start;

        /// <summary>Bytes retired at the front — the Netty index of
        /// data[start].</summary>
        private long discarded;

        /// <summary>
        /// Absolute indices that are never rebased: Clear and compaction move only discarded and
        /// start, so readerIndex and writerIndex only count up.
        /// </summary>
        private int readerIndex;
        private int writerIndex;
        /// <summary>
        /// Defaults to 0, so until MarkReaderIndex or Clear moves things on, the mark pins every
        /// byte from index 0 and WriteBytes can reclaim none of them.
        /// </summary>
        private int marked;

        /// <summary>
        /// The default capacity is only a starting size; WriteBytes grows the array when needed.
        /// </summary>
        public ByteBuf(int capacity = 1024) { data = new byte[capacity]; }
        public ByteBuf(byte[] bytes) { data = bytes; writerIndex = bytes.Length; }

        /// <summary>
        /// Maps an absolute index into data: with discarded 4 and start 0, index 6 is data[2].
        /// </summary>
        private int Phys(int logical) { return (int) (logical - discarded) + start; }

        public int ReaderIndex() { return readerIndex; }

        /// <summary>
        /// The lower bound is the first retained byte (discarded), not 0, because bytes before it
        /// are gone from data.
        /// </summary>
        public void ReaderIndex(int index) {
            if (index < discarded || index > writerIndex)
                throw new IndexOutOfRangeException("readerIndex: " + index
                    + " (expected: 0 <= readerIndex <= writerIndex(" + writerIndex + "))");
            readerIndex = index;
        }

        public int WriterIndex() { return writerIndex; }
        public bool IsReadable() { return writerIndex > readerIndex; }
        public int ReadableBytes() { return writerIndex - readerIndex; }

        public byte ReadByte() {
            if (readerIndex >= writerIndex)
                throw new IndexOutOfRangeException("readerIndex(" + readerIndex + ") + length(1) exceeds writerIndex("
                    + writerIndex + ")");
            // Reading only advances readerIndex; the byte stays in data until a later WriteBytes
            // reclaims it.
            return data[Phys(readerIndex++)];
        }

        public ByteBuf ReadBytes(int length) {
            if (length > ReadableBytes())
                throw new IndexOutOfRangeException("readerIndex(" + readerIndex + ") + length(" + length
                    + ") exceeds writerIndex(" + writerIndex + ")");
            // The result owns its own copy, so it is unaffected by later writes or compaction of
            // this buffer.
            var copy = new byte[length];
            Buffer.BlockCopy(data, Phys(readerIndex), copy, 0, length);
            readerIndex += length;
            return new ByteBuf(copy);
        }

        /// <summary>
        /// The mark is an absolute index and also limits how much WriteBytes may reclaim.
        /// </summary>
        public void MarkReaderIndex() { marked = readerIndex; }
        public void ResetReaderIndex() { readerIndex = marked; }

        public ByteBuf Clear() {
            // Drops all readable bytes without touching data: with writerIndex 10, discarded and
            // readerIndex both become 10, so zero bytes are held, and start 0 makes Phys(10) equal
            // data[0] for the next write.
            discarded = writerIndex;
            start = 0;
            readerIndex = writerIndex;
            return this;
        }

        /// <summary>Appends raw bytes at the end of the written region.
        /// Retired bytes are reclaimed only when the appended run does not
        /// fit; until then Clear() just advances indices. Space behind the
        /// reader can only go once the mark has been cleared or caught
        /// up.</summary>
        public void WriteBytes(byte[] src, int offset, int length) {
            // The number of bytes held from data[start], whether read or not.
            int count = (int) (writerIndex - discarded);
            // Compaction happens only when the new run does not fit after the held bytes.
            if (start + count + length > data.Length) {
                // keep counts held bytes lying before both the reader and a live mark, which may
                // be dropped; a mark below discarded no longer counts. With discarded 0,
                // readerIndex 4 and marked 4, keep is 4.
                int keep = (int) (Math.Min(readerIndex, marked < discarded ? readerIndex : marked) - discarded);
                int unread = count - keep;
                // Reuses data when survivors plus the new run fit, else allocates double the old
                // size or the exact need if larger. With capacity 8 holding 6 bytes: keep 4 gives
                // 2 + 4 = 6, so data is reused; keep 0 gives 6 + 4 = 10, so a 16-byte array is
                // made.
                var buf = unread + length > data.Length
                        ? new byte[Math.Max(data.Length * 2, unread + length)]
                        : data;
                // Slides the surviving bytes down to index 0.
                Buffer.BlockCopy(data, start + keep, buf, 0, unread);
                data = buf;
                start = 0;
                // discarded absorbs the dropped bytes so Phys still maps absolute indices: after
                // dropping 4, Phys(6) is 6 - 4 + 0 = 2.
                discarded += keep;
            }
            Buffer.BlockCopy(src, offset, data, Phys(writerIndex), length);
            writerIndex += length;
        }

        /// <summary>Decodes the readable bytes with the given charset.</summary>
        public string ToString(Encoding charset) { return charset.GetString(data, Phys(readerIndex), ReadableBytes()); }

        /// <summary>Copies the readable bytes.</summary>
        public byte[] ToArray() {
            // Copies without moving readerIndex.
            var copy = new byte[ReadableBytes()];
            Buffer.BlockCopy(data, Phys(readerIndex), copy, 0, copy.Length);
            return copy;
        }
    }
}

namespace io.netty.handler.codec {
    public class DecoderException : Exception {
        public DecoderException(string message) : base(message) { }
        public DecoderException(string message, Exception cause) : base(message, cause) { }
    }
}

namespace io.netty.handler.codec.http {
    /// <summary>
    /// The constructor is private, so only these five shared instances exist and statuses can be
    /// compared by reference.
    /// </summary>
    public sealed class HttpResponseStatus {
        public static readonly HttpResponseStatus OK = new HttpResponseStatus(200, "OK");
        public static readonly HttpResponseStatus BAD_REQUEST = new HttpResponseStatus(400, "Bad Request");
        public static readonly HttpResponseStatus NOT_FOUND = new HttpResponseStatus(404, "Not Found");
        public static readonly HttpResponseStatus METHOD_NOT_ALLOWED = new HttpResponseStatus(405, "Method Not Allowed");
        public static readonly HttpResponseStatus INTERNAL_SERVER_ERROR = new HttpResponseStatus(500, "Internal Server Error");
        public readonly int Code;
        public readonly string ReasonPhrase;
        private HttpResponseStatus(int code, string reasonPhrase) {
            Code = code;
            ReasonPhrase = reasonPhrase;
        }
        public override string ToString() {
            // Invariant culture keeps the digits plain, giving for example "404 Not Found".
            return Code.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + ReasonPhrase;
        }
    }

    public sealed class HttpMethod {
        public static readonly HttpMethod GET = new HttpMethod("GET");
        private readonly string name;
        private HttpMethod(string name) { this.name = name; }
        /// <summary>
        /// Only "GET" maps to the shared instance; any other name yields a fresh object on each
        /// call, and with no Equals override only GET compares equal.
        /// </summary>
        public static HttpMethod ValueOf(string name) { return name == "GET" ? GET : new HttpMethod(name); }
        public override string ToString() { return name; }
    }

    public sealed class HttpRequest {
        public HttpMethod Method;
        public string Uri;
        public string ProtocolVersion;

        /// <summary>Names are case-insensitive.</summary>
        public readonly Dictionary<string, string> Headers =
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Defaults to an empty array so code reading Content need not handle null.
        /// </summary>
        public byte[] Content = new byte[0];

        public HttpMethod GetMethod() { return Method; }
        public string GetUri() { return Uri; }

        /// <summary>
        /// Connection: close always wins; otherwise HTTP/1.1 is persistent by default, and other
        /// versions only with Connection: keep-alive, so HTTP/1.0 without the header gives false.
        /// The whole header value is compared, so a list such as "close, Upgrade" matches neither
        /// word.
        /// </summary>
        public bool IsKeepAlive() {
            string conn;
            Headers.TryGetValue("Connection", out conn);
            if (conn != null && conn.Equals("close", StringComparison.OrdinalIgnoreCase))
                return false;
            return ProtocolVersion == "HTTP/1.1" || (conn != null && conn.Equals("keep-alive", StringComparison.OrdinalIgnoreCase));
        }
    }

    public sealed class HttpResponse {
        public readonly HttpResponseStatus Status;
        public readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        public HttpResponse(HttpResponseStatus status) { Status = status; }

        /// <summary>
        /// Replaces the first case-insensitive match in place, keeping header order but taking the
        /// new name's casing; otherwise appends.
        /// </summary>
        public void SetHeader(string name, string value) {
            for (int i = 0; i < Headers.Count; i++)
                if (string.Equals(Headers[i].Key, name, StringComparison.OrdinalIgnoreCase)) {
                    Headers[i] = new KeyValuePair<string, string>(name, value);
                    return;
                }
            Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public void SetContentLength(long length) {
            SetHeader("Content-Length", length.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public byte[] EncodeHead() {
            var sb = new StringBuilder();
            // The status line always says HTTP/1.1, whatever the request used; headers follow in
            // list order and a blank line ends the head.
            sb.Append("HTTP/1.1 ").Append(Status).Append("\r\n");
            foreach (var header in Headers)
                sb.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            sb.Append("\r\n");
            // ASCII encoding turns any non-ASCII character in a header into '?'.
            return Encoding.ASCII.GetBytes(sb.ToString());
        }
    }

    public sealed class TooLongFrameException : Exception {
        public TooLongFrameException(string message) : base(message) { }
    }
}

namespace io.netty.bootstrap {
    public sealed class Pipeline {
        /// <summary>
        /// Zero or less disables the idle timer in Run.
        /// </summary>
        public int ReaderIdleSeconds;

        /// <summary>
        /// When null, each received chunk becomes one frame as it stands.
        /// </summary>
        public ByteToMessageDecoder FrameDecoder;

        /// <summary>
        /// Charset that turns each frame into the string given to the handler; UTF-8 without a
        /// byte-order mark.
        /// </summary>
        public Encoding StringDecoder = new UTF8Encoding(false);

        /// <summary>
        /// Required: Run calls it without a null check.
        /// </summary>
        public ChannelInboundHandlerAdapter Handler;
    }

    /// <summary>Binds a listener and gives each accepted connection its own
    /// channel. ServerBootstrap.Bind is fluent.</summary>
    public sealed class ServerBootstrap {
        public int MaxConnections { get; set; } = 500;
        private readonly Func<Pipeline> pipelineFactory;
        private TcpListener listener;
        private Thread acceptThread;
        private volatile bool stopping;
        /// <summary>
        /// Connections whose threads are running, changed only through Interlocked so the accept
        /// thread and the channel threads agree.
        /// </summary>
        private int open;

        public ServerBootstrap(Func<Pipeline> pipelineFactory) { this.pipelineFactory = pipelineFactory; }

        /// <summary>
        /// Usable only after Bind; with port 0 it reports the port that was assigned.
        /// </summary>
        public IPEndPoint LocalEndPoint { get { return (IPEndPoint) listener.LocalEndpoint; } }

        public ServerBootstrap Bind(IPAddress address, int port) {
            listener = new TcpListener(address, port);
            // ReuseAddress is set before Start so it applies to the bind.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "accept-" + port };
            acceptThread.Start();
            return this;
        }

        public void Stop() {
            // The flag is set before the listener stops, so the AcceptSocket failure that Stop
            // causes ends the loop instead of being retried; open connections keep running.
            stopping = true;
            if (listener != null) listener.Stop();
        }

        private void AcceptLoop() {
            while (!stopping) {
                Socket socket;
                try { socket = listener.AcceptSocket(); } catch (Exception) {
                    if (stopping) break;
                    // Any other accept failure is skipped and the loop accepts again.
                    continue;
                }
                /* Sockets past the cap are closed at once instead of
                 * getting a thread apiece. */
                if (Interlocked.Increment(ref open) > MaxConnections) {
                    // Undoing the increment keeps the count equal to running connection threads.
                    Interlocked.Decrement(ref open);
                    socket.Close();
                    continue;
                }
                SocketChannel channel = null;
                try {
                    socket.NoDelay = true;
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    socket.ReceiveBufferSize = 64 * 1024;
                    channel = new SocketChannel(socket);
                    // Called once per connection, so each connection gets whatever decoder and
                    // handler the factory builds for it.
                    var p = pipelineFactory();
                    var served = channel;
                    // The decrement in finally pairs with the increment above, however Run ends.
                    new Thread(() => { try { Run(served, p); } finally { Interlocked.Decrement(ref open); } })
                            { IsBackground = true, Name = "channel-" + channel.Id }.Start();
                } catch (Exception) {
                    // Setup failed before a thread took over, so the count is undone and the
                    // socket closed here.
                    Interlocked.Decrement(ref open);
                    if (channel != null) try { channel.Close(); } catch (Exception) { }
                    socket.Close();
                }
            }
        }

        /// <summary>Monotonic clock shared by the read loop and the idle
        /// check.</summary>
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>Drives one connection to EOF or error.</summary>
        private static void Run(SocketChannel channel, Pipeline p) {
            var ctx = new ChannelHandlerContext(channel);
            // Idle time is measured from accept until the first read.
            long lastRead = NowMs();

            /* Idle check: one poll a second of the monotonic clock. */
            Action idleFired = null;
            Timer idleTimer = null;
            if (p.ReaderIdleSeconds > 0) {
                bool fired = false;
                idleFired = () => p.Handler.UserEventTriggered(ctx, IdleStateEvent.READER_IDLE);
                // The first check runs after one second and then every second; fired limits the
                // event to once per idle stretch and is reset only after a read lands inside the
                // window. With ReaderIdleSeconds 5 and no reads, the event fires at the fifth tick
                // and not again.
                idleTimer = new Timer(delegate {
                    if (!fired && channel.IsActive()
                            && NowMs() - Interlocked.Read(ref lastRead) >= p.ReaderIdleSeconds * 1000L) {
                        fired = true;
                        Safe(p, ctx, idleFired);
                    } else if (NowMs() - Interlocked.Read(ref lastRead) < p.ReaderIdleSeconds * 1000L) {
                        fired = false;
                    }
                }, null, 1000, 1000);
            }

            try {
                /* Bytes the peer had on the wire before the handler ran sit
                 * in the kernel buffer. Read them now, to exhaustion, ahead
                 * of the blocking loop below. */
                var early = new List<byte[]>();
                Exception earlyError = null;
                bool earlyClosed = false;
                try {
                    // Poll with a zero timeout does not block; it also reports true for a closed
                    // peer, where Receive then returns 0.
                    while (channel.Socket.Poll(0, SelectMode.SelectRead)) {
                        var chunk = new byte[64 * 1024];
                        int n = channel.Socket.Receive(chunk);
                        if (n <= 0) { earlyClosed = true; break; }
                        Array.Resize(ref chunk, n);
                        early.Add(chunk);
                    }
                } catch (Exception e) {
                    earlyError = e;
                }
                // Closing here, before ChannelActive, means the handler sees an inactive channel
                // yet still gets the early bytes, and the blocking loop below is skipped.
                if (earlyClosed || earlyError != null) channel.Close();
                if (p.FrameDecoder != null)
                    p.FrameDecoder.ChannelActive(ctx);
                // The order is decoder active, then handler active, then the early chunks, then
                // any early error.
                Safe(p, ctx, () => p.Handler.ChannelActive(ctx));
                foreach (var chunk in early)
                    Read(p, ctx, chunk, chunk.Length);
                if (earlyError != null)
                    Safe(p, ctx, () => p.Handler.ExceptionCaught(ctx, earlyError));

                // One buffer is reused for every Receive, so Read must not keep it.
                var buf = new byte[64 * 1024];
                while (channel.IsActive()) {
                    int n;
                    try { n = channel.Socket.Receive(buf); } catch (Exception e) {
                        /* A failed read on a still-open channel closes it
                         * and goes to the exception handler. */
                        if (channel.IsActive()) {
                            channel.Close();
                            var ex = e;
                            Safe(p, ctx, () => p.Handler.ExceptionCaught(ctx, ex));
                        }
                        // Returning still runs the finally block's teardown.
                        return;
                    }
                    if (n <= 0) return; /* EOF */
                    // The timestamp is updated before the handler runs, so a slow handler does not
                    // count as idle time.
                    Interlocked.Exchange(ref lastRead, NowMs());
                    Read(p, ctx, buf, n);
                }
            } finally {
                // The timer is disposed before the inactive callbacks, so no further checks are
                // scheduled.
                if (idleTimer != null) idleTimer.Dispose();
                channel.Close();
                p.FrameDecoder?.ChannelInactive(ctx);
                Safe(p, ctx, () => p.Handler.ChannelInactive(ctx));
            }
        }

        /// <summary>Decodes one chunk of the socket: frames reach the string
        /// decoder and the handler only after the whole chunk decoded, and
        /// any frame decoded before a failure is delivered ahead of it.</summary>
        private static void Read(Pipeline p, ChannelHandlerContext ctx, byte[] buf, int n) {
            // The decoder must add only ByteBuf instances, since the loop below casts every frame
            // to ByteBuf.
            var frames = new List<object>();
            Exception decodeError = null;
            try {
                if (p.FrameDecoder != null) {
                    p.FrameDecoder.ChannelRead(ctx, buf, n, frames);
                } else {
                    // Capacity equal to the chunk lets WriteBytes copy without growing; the copy
                    // is needed because Run reuses buf.
                    var whole = new ByteBuf(Math.Max(n, 1));
                    whole.WriteBytes(buf, 0, n);
                    frames.Add(whole);
                }
            } catch (Exception e) {
                decodeError = e;
            }
            // A handler exception on one frame goes to ExceptionCaught and does not stop the
            // frames after it.
            foreach (ByteBuf frame in frames) {
                string text = frame.ToString(p.StringDecoder);
                try {
                    p.Handler.ChannelRead(ctx, text);
                } catch (Exception e) {
                    var ex = e;
                    Safe(p, ctx, () => p.Handler.ExceptionCaught(ctx, ex));
                }
            }
            // A decode failure is reported only after every frame decoded before it has been
            // delivered.
            if (decodeError != null) {
                var err = decodeError;
                Safe(p, ctx, () => p.Handler.ExceptionCaught(ctx, err));
            }
        }

        private static long NowMs() { return Clock.ElapsedMilliseconds; }

        /// <summary>
        /// Swallows anything the action throws and logs it as a warning, so a failing handler
        /// cannot end the connection thread.
        /// </summary>
        private static void Safe(Pipeline p, ChannelHandlerContext ctx, Action a) {
            try { a(); } catch (Exception e) {
                LoggerFactory.GetLogger("netty").Warn("An exception was thrown by a handler", e);
            }
        }
    }
}
