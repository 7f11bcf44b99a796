/*
 * Maintains this node's view of the server cluster. The static constructor loads every server
 * record and starts a background thread. Every 5 seconds that thread writes this node's heartbeat
 * (load, connection count, version), reloads the server list, recomputes the total connection
 * count, then runs GameRegistry.Update and ClusterService.Cleanup. The query methods filter the
 * cached list to live servers of this node's cluster and pick among them by role, load or
 * connection count.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using platform.model.entity;
using platform.util;

using static System.Threading.Thread;
using static platform.model.entity.Server;


namespace platform.service {
    using Server = platform.model.entity.Server;
    public class ServersService {
        private const int MAX_INACTIVE_TIME_MS = 30000;
        private static List<Server> servers = new List<Server>();
        private static int _totalConnections = 0;

        /// <summary>
        /// The body is empty; calling it runs the static constructor if it has not run yet.
        /// </summary>
        public static void Init() {
        }

        public static List<Server> Servers() {
            string cluster = MyCluster();
            var myServers = new List<Server>();
            foreach (Server p in servers) {
                // A server counts only if it is in this node's cluster and has not been silent for
                // 30 seconds.
                if (p.cluster.Equals(cluster) && !p.HasStopped(MAX_INACTIVE_TIME_MS)) {
                    myServers.Add(p);
                }
            }

            return myServers;
        }

        public static List<Server> Servers(ServerRole r) {
            var ret = new List<Server>();
            foreach (Server p in Servers()) {
                if (p.HasRole(r))
                    ret.Add(p);
            }

            return ret;
        }

        public static Server LowestLoad(ServerRole r) {
            Server ret = null;
            foreach (Server p in Servers(r)) {
                // The strict comparison keeps the first of equally loaded servers; the result is
                // null when no live server has the role.
                if (ret == null || p.averageLoad < ret.averageLoad) {
                    ret = p;
                }
            }

            return ret;
        }

        public static Server LeastConnections(ServerRole r) {
            Server ret = null;
            foreach (Server p in Servers(r)) {
                if (ret == null || p.connectionCount < ret.connectionCount) {
                    ret = p;
                }
            }

            return ret;
        }

        private class ServerUpdateThread {
            public virtual void Start() {
                thread = new System.Threading.Thread(new ThreadStart(Run))
                    {IsBackground = true, Name = "ServerUpdateThread"};
                thread.Start();
            }

            public virtual void Run() {
                while (true) {
                    RunOnce();
                    try {
                        Sleep(5000);
                    } catch (ThreadInterruptedException) {
                    }
                }
            }

            internal static void RunOnce() {
                try {
                    Dao.EntityManager();
                    Server s = FindByConfigId();
                    // The load reported for this node is the number of active AI games.
                    double aiload = GameRegistry.NumberOfActiveAiGames();
                    int conns = UserRegistry.Size();
                    s.averageLoad = aiload;
                    s.connectionCount = conns;
                    s.version = "3.0.0";
                    // Saved before the list is reloaded, so the new cache includes this node's
                    // fresh heartbeat.
                    s.Save();
                    UpdateServers();
                    SumTotalConnections();
                    GameRegistry.Update();
                    ClusterService.Cleanup();
                } catch (System.Exception e) {
                    LogUtil.game.Error("Exception in ServerUpdateThread", e);
                } finally {
                    // Each pass gets its own entity manager, which is closed even when a step
                    // throws; a throw also skips the steps after it.
                    Dao.SafeCloseEntityManager();
                }
            }

            private Thread thread;
        }

        private static void UpdateServers() {
            servers = All();
        }

        private static string MyCluster()
        {
            return FindByConfigId().cluster;
        }

        public static int TotalConnections() {
            return _totalConnections;
        }

        private static void SumTotalConnections() {
            int result = 0;
            foreach (Server s in Servers()) {
                result += s.connectionCount;
            }

            _totalConnections = result;
        }

        static ServersService() {
            UpdateServers();
            new ServerUpdateThread().Start();
        }

        /// <summary>
        /// Runs one pass synchronously on the caller's thread.
        /// </summary>
        public static void ServerUpdateStep() {
            ServerUpdateThread.RunOnce();
        }
    }
}
