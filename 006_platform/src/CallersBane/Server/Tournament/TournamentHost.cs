/*
 * Recovers the tournament service's saved state, publishes the service through the registry and
 * then runs a step about once a second on a background thread. Recovery and each step run inside
 * InTransaction, which logs and rolls back failures instead of throwing. On each change the
 * service reports, every online player is sent a fresh tournament view.
 */
using System;
using System.Threading;
using platform.message;
using platform.message.tournament;
using platform.model.entity;
using platform.service;
using platform.util;

namespace CallersBane.Server.Tournament
{
    /// <summary>
    /// Runs the tournament service on its own thread and broadcasts its changes</summary>
    public sealed class TournamentHost
    {
        private readonly TournamentRegistry registry;
        private readonly Thread loop;
        /// <summary>
        /// Read by the loop thread each round and cleared by Stop; volatile so the change is seen
        /// across threads.
        /// </summary>
        private volatile bool running = true;

        private TournamentHost(TournamentService service, TournamentRegistry registry)
        {
            Service = service;
            this.registry = registry;
            // A background thread does not keep the process alive at shutdown.
            loop = new Thread(Run) { IsBackground = true, Name = "tournaments" };
        }

        public TournamentService Service { get; }

        public static TournamentHost Start(Func<string, string> settings, TournamentRegistry registry)
        {
            if (registry == null) throw new ArgumentNullException(nameof(registry));
            var realSettings = TournamentSettings.From(settings);
            var service = new TournamentService(realSettings, new TournamentStore(),
                new PlatformTournamentPlayers(), new PlatformTournamentGames(),
                java.lang.JavaSystem.Clock, java.lang.JavaRandoms.NewRandom(),
                () => platform.model.entity.vars.Vars.RewardMultiplierAll());
            bool recovered = false;
            // InTransaction swallows failures, so the flag stays false when Recover throws.
            InTransaction(() => { service.Recover(); recovered = true; });
            // Without its saved state the loop would open a second event over the saved one, so
            // tournaments stay off (the server still starts) until a restart recovers them.
            if (!recovered) return null;
            service.Changed += () => Broadcast(service);
            var host = new TournamentHost(service, registry);
            // The registry is filled before the loop starts; the service also serves as the game
            // hooks.
            registry.Host = host;
            registry.Service = service;
            registry.Games = service;
            host.loop.Start();
            return host;
        }

        public void Stop()
        {
            running = false;
            registry.Games = null;
            registry.Service = null;
            registry.Host = null;
            // When called from the loop itself, joining would wait on its own thread, so the join
            // is skipped; otherwise it waits at most 2 s.
            if (Thread.CurrentThread != loop) loop.Join(2000);
        }

        private void Run()
        {
            while (running) {
                InTransaction(Service.Step);
                // Sleeps in ten 100 ms slices, about one step per second, so Stop is noticed
                // within about 100 ms.
                for (int i = 0; i < 10 && running; i++) Thread.Sleep(100);
            }
        }

        /// <summary>Everybody's tournament view is sent again</summary>
        public static void Broadcast(TournamentService service)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            foreach (var p in UserRegistry.AllProfiles()) {
                // Each online profile gets a view built for its own id.
                MessageCenter.Post(new TournamentInfo(TournamentView.For(service, p.Id().Value)), p);
            }
        }

        /// <summary>
        ///   Runs the action with an entity manager, rolling back when it fails
        /// </summary>
        public static void InTransaction(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            try {
                Dao.EntityManager();
                action();
                Dao.CloseEntityManager();
            } catch (Exception e) when (!(e is ThreadAbortException)) {
                LogUtil.game.Error("tournaments: " + e.Message, e);
                Dao.Rollback();
                Dao.SafeSilentCloseEntityManager();
            }
        }
    }
}
