using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using platform.game;

namespace CallersBane.Offline {
    public static class OfflineServer {
        public enum State {
            Stopped,
            Starting,
            Running,
            Failed
        }

        public const string SeedSnapshot = "store.snapshot";
        public const string SeedBlobs = "store.blobs";

        /// <summary>
        /// Set just before the host starts and never cleared. After that point, every new Start is
        /// refused.
        /// </summary>
        private static bool serverStarted;
        private static readonly object sync = new object();
        /// <summary>
        /// Written by the start thread without the lock and read from other threads through Status,
        /// so it is volatile.
        /// </summary>
        private static volatile State state = State.Stopped;

        public static State Status { get { return state; } }
        public static bool HasRun { get { return serverStarted; } }
        public static int Port { get; private set; }
        public static string Error { get; private set; }
        public static string LogFile { get; private set; }
        public static long StartMillis { get; private set; }
        public static bool Seeded { get; private set; }

        public static void Start(string dataDir, string seedDir, string logLevel) {
            lock(sync) {
                // A start that is under way or already done is ignored, so repeated calls do
                // nothing.
                if(state == State.Starting || state == State.Running) {
                    return;
                }
                if(serverStarted) {
                    Error = "The offline server has stopped; restart the game to start it again.";
                    state = State.Failed;
                    return;
                }
                state = State.Starting;
                Error = null;
                // Start returns at once; the outcome shows up later in Status and Error.
                Thread thread = new Thread(delegate() { Run(dataDir, seedDir, logLevel); }) { IsBackground = true, Name = "offline-server-start" };
                thread.Start();
            }
        }

        public static bool SeedStore(string dbDir, string seedDir) {
            // Only the blobs seed is checked up front. If the snapshot seed is absent and no copy
            // exists yet, File.Copy throws inside CopyOnce.
            if(!File.Exists(Path.Combine(seedDir, SeedBlobs))) {
                throw new FileNotFoundException("The offline store seed is missing: " + Path.Combine(seedDir, SeedBlobs) + " (tools/client-offline.sh)");
            }
            Directory.CreateDirectory(dbDir);
            // The result tells whether the snapshot was copied this time, that is, whether the
            // database was freshly seeded. Files already present are kept.
            bool seeded = CopyOnce(Path.Combine(seedDir, SeedSnapshot), Path.Combine(dbDir, SeedSnapshot));
            CopyOnce(Path.Combine(seedDir, SeedBlobs), Path.Combine(dbDir, SeedBlobs));
            return seeded;
        }

        private static bool CopyOnce(string from, string to) {
            if(File.Exists(to)) {
                return false;
            }
            // Copying to a .tmp name and then moving it means an interrupted copy never appears
            // under the final name, where it would count as already seeded next time.
            File.Copy(from, to + ".tmp", true);
            File.Move(to + ".tmp", to);
            return true;
        }

        private static void Run(string dataDir, string seedDir, string logLevel) {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            try {
                string dbDir = Path.Combine(dataDir, "db");
                Seeded = SeedStore(dbDir, seedDir);
                string logFile = Path.Combine(dataDir, "server.log");
                // The previous log becomes server.prev.log, replacing any older one, so each run
                // starts an empty server.log.
                if(File.Exists(logFile)) {
                    File.Copy(logFile, Path.Combine(dataDir, "server.prev.log"), true);
                    File.Delete(logFile);
                }
                int port = FreePortPair();
                Server.Host.ServerConfig config = new Server.Host.ServerConfig();
                config.Values["scrolls.node.id"] = "test-server";
                config.Values["db.dir"] = dbDir;
                config.Values["db.blobdir"] = dbDir;
                config.Values["db.dump"] = Path.Combine(seedDir, "database.sql");
                config.Values["timezone"] = "UTC";
                config.Values["server.port"] = port.ToString(CultureInfo.InvariantCulture);
                config.Values["server.bind"] = "127.0.0.1";
                config.Values["user.home"] = dataDir;
                // A null or empty level falls back to WARN.
                config.Values["log.level"] = string.IsNullOrEmpty(logLevel) ? "WARN" : logLevel;
                config.Values["log.file"] = logFile;
                config.Values["jobs.priority"] = "BelowNormal";
                ContentDir = ContentFolder(seedDir);
                if(ContentDir != null) {
                    config.Values["content.dir"] = ContentDir;
                }
                config.Apply();
                // the server already writes to server.log; the sink would only duplicate that
                org.slf4j.LoggerFactory.Sink = _ => { };
                LogFile = logFile;
                // From here on a failed host start cannot be retried in this process, unlike
                // failures in the steps above.
                lock(sync) {
                    serverStarted = true;
                }
                Server.Host.ServerHost.Start(config);
                // Returning from the host start is not taken as success; the game server must also
                // have a local endpoint.
                if(GameServer.LocalEndPoint == null) {
                    throw new InvalidOperationException("The offline server did not open its port; see " + logFile);
                }
                // Port and StartMillis are filled before the state turns Running, so a reader that
                // sees Running finds them set.
                Port = port;
                StartMillis = sw.ElapsedMilliseconds;
                state = State.Running;
            } catch(Exception exception) {
                // Any failure, including a missing seed or no free port, ends in Failed with the
                // exception type and message in Error.
                Error = exception.GetType().Name + ": " + exception.Message;
                state = State.Failed;
            }
        }

        public static string ContentDir { get; private set; }

        public static string ContentFolder(string seedDir) {
            // A set CALLERSBANE_CONTENT variable takes precedence. If it names no existing folder,
            // the result is null and the bundled folder is not tried.
            string env = Environment.GetEnvironmentVariable("CALLERSBANE_CONTENT");
            if(!string.IsNullOrEmpty(env)) {
                return Directory.Exists(env) ? env : null;
            }
            string bundled = Path.Combine(seedDir, "content");
            return Directory.Exists(bundled) ? bundled : null;
        }

        public static string RuntimeReport() {
            return "DeepCloner IL emit " + (Gameplay.DeepCloner.UseEmit ? "in use" : "off (reflection fallback)") + ", signed-in connections: " + platform.service.UserRegistry.ActiveChannels().Size();
        }

        public static void Stop() {
            lock(sync) {
                // State turns Stopped under the lock, so a second Stop returns at once.
                if(state != State.Running) {
                    return;
                }
                state = State.Stopped;
            }
            // shutting down can block for a while: it runs on its own thread and is
            // waited for at most five seconds
            Thread thread = new Thread(delegate() {
                try {
                    foreach(io.netty.channel.Channel channel in platform.service.UserRegistry.ActiveChannels()) {
                        channel.Close();
                    }
                    Server.Host.ServerHost.Shutdown();
                } catch(Exception exception) {
                    Error = "stop: " + exception.Message;
                }
                // Logging to file is switched off after the shutdown attempt, even when it threw.
                org.slf4j.LoggerFactory.LogToFile(null);
            }) { IsBackground = true, Name = "offline-server-stop" };
            thread.Start();
            thread.Join(5000);
        }

        private static int FreePortPair() {
            // Ports 28081, 28083 and so on up to 28479 are tried first, each needing the next port
            // free too. For example, 28081 is chosen only if 28081 and 28082 can both be bound.
            for(int port = 28081; port < 28481; port += 2) {
                if(Free(port) && Free(port + 1)) {
                    return port;
                }
            }
            // Otherwise the system assigns a port up to 50 times. Each one is released and
            // rechecked with its neighbour, and 65535 is rejected because it has no next port.
            for(int attempt = 0; attempt < 50; attempt++) {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint) probe.LocalEndpoint).Port;
                probe.Stop();
                if(port < 65535 && Free(port) && Free(port + 1)) {
                    return port;
                }
            }
            throw new IOException("No free port pair on 127.0.0.1");
        }

        private static bool Free(int port) {
            // The listener binds exclusively and is stopped in every case, so a true result leaves
            // the port unbound again.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port) { ExclusiveAddressUse = true };
            try {
                listener.Start();
                return true;
            } catch(SocketException) {
                return false;
            } finally {
                listener.Stop();
            }
        }
    }
}
