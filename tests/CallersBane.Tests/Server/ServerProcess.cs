using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>The one game server that the tests of the "Server" collection share.</summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerProcess> { }

    /// <summary>
    /// The game server (006) as its README command runs it: the program in a child process, with
    /// its store in a temporary db.dir, built from the seed, on a free loopback port pair (game
    /// port, HTTP port + 1). A child process, because the server's services are static: one host
    /// per process, never started twice.
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        /// <summary>An admin account that the store is built with (db.fixtures), for admin-only messages.</summary>
        public const string Admin = "admin", AdminPassword = "admin-pass";

        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();
        private readonly bool ownsDir;
        private static int accounts;

        public readonly string DbDir;
        public readonly int Port;
        public int HttpPort => Port + 1;

        /// <summary>Everything the server wrote to stdout and stderr so far.</summary>
        public string Output { get { lock (output) return output.ToString(); } }

        /// <summary>A server on a new temporary folder (the shared one of the collection).</summary>
        public ServerProcess() : this(null, Array.Empty<string>()) { }

        /// <summary>Starts a server on dbDir (a new temporary folder when null); settings are more -Dkey=value.</summary>
        public static ServerProcess Start(string dbDir, params string[] settings) => new ServerProcess(dbDir, settings);

        private ServerProcess(string dbDir, string[] settings)
        {
            ownsDir = dbDir == null;
            DbDir = dbDir ?? Path.Combine(Path.GetTempPath(), "cb-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DbDir);
            string fixtures = Path.Combine(DbDir, "fixtures.sql");
            // The README's first admin (admin-fixture.sql beside the seed) is the one the tests sign in as.
            File.Copy(Path.Combine(SeedDir(), "admin-fixture.sql"), fixtures, true);
            Port = FreePortPair();
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = DbDir, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            foreach (string arg in new[] { "exec", typeof(global::CallersBane.Server.Host.ServerHost).Assembly.Location,
                "-Ddb.dir=" + DbDir, "-Ddb.dump=" + SeedDir(), "-Ddb.fixtures=" + fixtures,
                "-Dserver.bind=127.0.0.1", "-Dserver.port=" + Port })
                start.ArgumentList.Add(arg);
            foreach (string setting in settings) start.ArgumentList.Add(setting);
            var running = new ManualResetEventSlim();
            DataReceivedEventHandler collect = (s, e) =>
            {
                if (e.Data == null) return;
                lock (output) output.AppendLine(e.Data);
                if (e.Data.Contains("server running")) running.Set();
            };
            process = new Process { StartInfo = start };
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            for (int waited = 0; !running.Wait(100); waited += 100)
                if (process.HasExited || waited > 60000)
                    throw new InvalidOperationException("The server did not start:\n" + Output);
        }

        /// <summary>The seed folder of the checkout the tests run from.</summary>
        internal static string SeedDir()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string seed = Path.Combine(dir.FullName, "006_platform", "data", "seed");
                if (Directory.Exists(seed)) return seed;
            }
            throw new DirectoryNotFoundException("006_platform/data/seed above " + AppContext.BaseDirectory);
        }

        private static int FreePortPair()
        {
            while (true)
            {
                var first = new TcpListener(IPAddress.Loopback, 0);
                first.Start();
                int port = ((IPEndPoint)first.LocalEndpoint).Port;
                var second = new TcpListener(IPAddress.Loopback, port + 1);
                try { second.Start(); second.Stop(); return port; }
                catch (SocketException) { }
                finally { first.Stop(); }
            }
        }

        /// <summary>What the client sends for a password: the lower-case hex SHA-256 of it.</summary>
        public static string Hash(string password) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(password)));

        /// <summary>A new connection; the server's greeting (ServerInfo) is waiting in it.</summary>
        public GameClient Connect() => new GameClient(Port);

        /// <summary>Registers a new account with a unique name and signs it in (FirstConnect) and into the lobby (JoinLobby).</summary>
        public GameClient SignInNew(string prefix = "player", string password = "password1")
        {
            var client = Connect();
            string name = prefix + Interlocked.Increment(ref accounts) + "_" + Port % 1000;
            Assert.Equal("Ok", client.Request("RegisterAccount", new { username = name, password = Hash(password) })["msg"]?.ToString());
            client.SignIn(name, password);
            return client;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int signal);

        [DllImport("libc")]
        private static extern int sigaction(int signal, IntPtr action, byte[] old);

        [DllImport("libc")]
        private static extern IntPtr signal(int signal, IntPtr handler);

        /// <summary>
        /// A test run started in the background of a shell ignores Ctrl+C, and children inherit that:
        /// the server must see the default, so that its own Ctrl+C handling is set up.
        /// </summary>
        static ServerProcess()
        {
            if (OperatingSystem.IsWindows()) return;
            var old = new byte[256];
            if (sigaction(2, IntPtr.Zero, old) == 0 && BitConverter.ToInt64(old, 0) == 1) signal(2, IntPtr.Zero);
        }

        /// <summary>Ctrl+C (SIGINT) and the wait for the end; the exit code, or null if it had to be killed.</summary>
        public int? Stop()
        {
            if (!process.HasExited)
            {
                if (OperatingSystem.IsWindows()) process.Kill(); else kill(process.Id, 2);
                if (!process.WaitForExit(20000)) { process.Kill(true); process.WaitForExit(); return null; }
            }
            process.WaitForExit();
            return process.ExitCode;
        }

        public void Dispose()
        {
            Stop();
            if (ownsDir) try { Directory.Delete(DbDir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// A connection that speaks the game's protocol: each message sent is a JSON object with "msg";
    /// each one read ends with a blank line. Each client comes from its own loopback address, as
    /// the server counts account registrations per address.
    /// </summary>
    public sealed class GameClient : IDisposable
    {
        private static int address = 1;
        private readonly TcpClient tcp;
        private readonly NetworkStream stream;
        private readonly StringBuilder text = new StringBuilder();
        private readonly List<JsonObject> pending = new List<JsonObject>();
        private readonly byte[] buffer = new byte[65536];
        private readonly char[] chars = new char[65536];
        private readonly Decoder utf8 = Encoding.UTF8.GetDecoder();

        public string Name { get; private set; }

        /// <summary>True once the server has closed the connection.</summary>
        public bool Closed { get; private set; }

        public GameClient(int port)
        {
            int n = Interlocked.Increment(ref address);
            var from = OperatingSystem.IsLinux() ? new IPAddress(new byte[] { 127, 0, (byte)(n / 250 % 250), (byte)(2 + n % 250) }) : IPAddress.Loopback;
            tcp = new TcpClient(new IPEndPoint(from, 0));
            tcp.Connect(IPAddress.Loopback, port);
            stream = tcp.GetStream();
        }

        public void Send(string msg, object fields = null)
        {
            var json = fields == null ? new JsonObject() : JsonSerializer.SerializeToNode(fields).AsObject();
            json["msg"] = msg;
            var bytes = Encoding.UTF8.GetBytes(json.ToJsonString());
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The first message named msg, from those read and not yet taken or from the connection;
        /// null when the connection closes or nothing comes in time. Others stay for later calls.
        /// </summary>
        public JsonObject WaitFor(string msg, int timeoutMs = 15000) => WaitFor(m => m["msg"]?.ToString() == msg, timeoutMs);

        public JsonObject WaitFor(Func<JsonObject, bool> match, int timeoutMs = 15000)
        {
            var clock = Stopwatch.StartNew();
            for (int seen = 0; ; seen++)
            {
                if (seen == pending.Count && !Read(timeoutMs - (int)clock.ElapsedMilliseconds)) return null;
                if (match(pending[seen])) { var found = pending[seen]; pending.RemoveAt(seen); return found; }
            }
        }

        /// <summary>Reads the next message into pending; false on a timeout or a closed connection.</summary>
        private bool Read(int timeoutMs)
        {
            int end;
            while ((end = text.ToString().IndexOf("\n\n", StringComparison.Ordinal)) < 0)
            {
                if (timeoutMs <= 0) return false;
                tcp.ReceiveTimeout = timeoutMs;
                var clock = Stopwatch.StartNew();
                int read;
                try { read = stream.Read(buffer, 0, buffer.Length); }
                catch (IOException e) when (e.InnerException is SocketException { SocketErrorCode: SocketError.TimedOut }) { return false; }
                catch (IOException) { read = 0; }
                if (read == 0) { Closed = true; return false; }
                text.Append(chars, 0, utf8.GetChars(buffer, 0, read, chars, 0));
                timeoutMs -= (int)clock.ElapsedMilliseconds;
            }
            string frame = text.ToString(0, end).Trim();
            text.Remove(0, end + 2);
            if (frame.Length == 0) return Read(timeoutMs);
            pending.Add(JsonNode.Parse(frame).AsObject());
            return true;
        }

        /// <summary>Sends msg and waits for its answer: the Ok or Fail whose op is msg.</summary>
        public JsonObject Request(string msg, object fields = null)
        {
            Send(msg, fields);
            return WaitFor(m => m["msg"]?.ToString() is "Ok" or "Fail" && m["op"]?.ToString() == msg);
        }

        /// <summary>Signs in as the client does: FirstConnect with the hashed password, then JoinLobby.</summary>
        public void SignIn(string name, string password)
        {
            Assert.Equal("Ok", Request("FirstConnect", new { email = name, password = ServerProcess.Hash(password) })?["msg"]?.ToString());
            Assert.Equal("Ok", Request("JoinLobby")?["msg"]?.ToString());
            Name = name;
        }

        public void Dispose() => tcp.Dispose();
    }
}
