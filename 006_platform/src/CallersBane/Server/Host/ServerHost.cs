/*
 * Runs the server process. Main builds and applies the config, then either exports a store seed,
 * runs the competitive export, runs a named tool against the store, or starts the server and waits
 * for Ctrl+C. Start opens the store, loads content, applies and validates settings, then starts
 * the platform server and the tournament and campaign hosts. Shutdown stops the hosts and both
 * servers before disposing the store. Database holds the store Start opened and is null again
 * after Shutdown.
 */
using System;
using System.IO;
using System.Threading;
using platform.bootstrapper;
using platform.game;
using platform.http;
using platform.message.campaign;
using javax.persistence;
using org.slf4j;

namespace CallersBane.Server.Host
{
    public static class ServerHost
    {
        public static Store.Database Database { get; private set; }
        static readonly object shutdownLock = new object();

        /// <summary>
        /// The modes are checked in the order export.seed, export.competitive, tool, so a config
        /// that sets several runs only the first. Each of them returns without starting the server.
        /// </summary>
        public static int Main(string[] args)
        {
            var config = ServerConfig.FromArgs(args);
            config.Apply();
            string seedOut = config.Get("export.seed");
            if (!string.IsNullOrEmpty(seedOut))
            {
                var opts = config.DatabaseOptions();
                opts.InMemory = true;
                using (var db = Store.Database.Open(opts)) db.WriteSeed(seedOut);
                Console.Error.WriteLine("store seed written to " + Path.GetFullPath(seedOut));
                return 0;
            }
            string competitiveOut = config.Get("export.competitive");
            if (!string.IsNullOrEmpty(competitiveOut)) return CompetitiveExportCommand.Run(config, competitiveOut);
            string tool = config.Get("tool");
            if (!string.IsNullOrEmpty(tool))
            {
                // A tool that works on the store (ImportGraphics, TowerGenerator, the scripts) runs its own Main on
                // the store the server opens from the same settings; disposing it persists the work.
                using (var db = Store.Database.Open(config.DatabaseOptions()))
                {
                    Persistence.Use(db);
                    // tool is a full type name in this assembly, and GetType with true throws when
                    // no such type exists. The type's public static Main gets an empty argument
                    // array, and the using block then disposes the store.
                    typeof(ServerHost).Assembly.GetType(tool, true).GetMethod("Main").Invoke(null, new object[] { Array.Empty<string>() });
                }
                return 0;
            }
            Start(config);
            var stop = new ManualResetEventSlim();
            // Cancelling the event keeps the process alive on Ctrl+C, so Shutdown runs before Main
            // returns.
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            string build = ServerBuildSetting.Id();
            Console.Error.WriteLine("Caller's Bane server running (node " + config.Get("scrolls.node.id") +
                (build != null ? ", build " + build : "") + "). Ctrl+C to stop.");
            stop.Wait();
            Shutdown();
            return 0;
        }

        public static Store.Database Start(ServerConfig config)
        {
            // Content is applied to the store before Persistence.Use hands it to the game code.
            // The Validate calls throw ArgumentException before platform.Server.Main starts
            // anything.
            Database = Store.Database.Open(config.DatabaseOptions());
            string contentDir = ContentOverlayStore.Directory(config);
            ContentOverlayStore.Apply(Database, contentDir);
            Persistence.Use(Database);
            AllCardsSetting.Apply(config);
            GoldSettings.Apply(config);
            NewsSetting.Apply(config);
            ClientUpdateSettings.Validate(config);
            ServerBuildSetting.Validate(config);
            SpectateDelaySetting.Validate(config);
            // Before the server serves its first request: the tuned values reach every client from then on.
            ContentCostTable.Apply(contentDir);
            ApplyNodeSettings(config);
            platform.Server.Main(Array.Empty<string>());
            // The tournament and campaign hosts start after platform.Server.Main. They read
            // settings through config.Get and take their registries from the server container.
            CallersBane.Server.Tournament.TournamentHost.Start(config.Get,
                                                               ServerContainer.GetContainer().GetComponent<CallersBane.Server.Tournament.TournamentRegistry>());
            CallersBane.Server.Campaign.CampaignHost.Start(config.Get,
                                                           ServerContainer.GetContainer().GetComponent<CallersBane.Server.Campaign.CampaignRegistry>(),
                                                           CampaignInfo.Push);
            return Database;
        }

        /// Writes server.name, server.port and server.ip onto this node's server list entry.
        public static void ApplyNodeSettings(ServerConfig config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            string name = config.Get("server.name"), port = config.Get("server.port"), ip = config.Get("server.ip");
            // With none of the three set, the entry is not looked up. When no entry matches,
            // nothing is written, but the entity manager is still closed.
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(port) && string.IsNullOrEmpty(ip)) return;
            var server = platform.model.entity.Server.FindByConfigId();
            if (server != null)
            {
                if (!string.IsNullOrEmpty(name)) server.name = name;
                if (!string.IsNullOrEmpty(port)) server.port = java.lang.JavaNumbers.ParseInt(port);
                if (!string.IsNullOrEmpty(ip)) server.SetIp(ip);
            }
            platform.model.entity.Dao.CloseEntityManager();
        }

        public static void Shutdown()
        {
            // The lock and the null check turn a repeated or concurrent Shutdown into a no-op
            // after the first one. The store is disposed last, after the hosts and both servers.
            lock (shutdownLock)
            {
                if (Database == null) return;
                Console.Error.WriteLine("Caller's Bane server stopping");
                // Host?.Stop skips a registry that has no host.
                ServerContainer.GetContainer().GetComponent<CallersBane.Server.Tournament.TournamentRegistry>().Host?.Stop();
                ServerContainer.GetContainer().GetComponent<CallersBane.Server.Campaign.CampaignRegistry>().Host?.Stop();
                GameServer.Stop();
                HttpServer.Stop();
                Database.Dispose();
                Database = null;
                Console.Error.WriteLine("Caller's Bane server stopped");
            }
        }
    }
}
