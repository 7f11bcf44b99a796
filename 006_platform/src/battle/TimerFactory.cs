/*
 * Drives the timers of running multiplayer games from one background thread, started by the first
 * Watch call and never stopped. Every 100 ms a tick copies the watched list, then polls each
 * game's core timers while holding that game's lock. It closes the entity manager when a timer
 * fired, or rolls back and closes it when a poll threw. A game leaves the list once it is over and
 * has no pending timers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using platform.model.entity;
using platform.util;

namespace battle
{
    public static class TimerFactory
    {
        private const int TickMillis = 100;

        private static Thread thread;

        private static readonly List<Game> games = new List<Game>();

        public static void Watch(Game game)
        {
            if (game.GetGameType().IsSingleplayer())
            {
                return;
            }
            // The list lock also guards thread creation, so only one timer thread is ever started.
            lock (games)
            {
                games.Add(game);
                if (thread == null)
                {
                    thread = new Thread(Run) {IsBackground = true, Name = "hashed-wheel-timer"};
                    thread.Start();
                }
            }
        }

        private static void Run()
        {
            while (true)
            {
                try
                {
                    // An interrupted sleep just ends early; the tick still runs.
                    Thread.Sleep(TickMillis);
                }
                catch (ThreadInterruptedException)
                {
                }
                Tick();
            }
        }

        public static void Tick()
        {
            List<Game> gs;
            lock (games)
            {
                // Working on a copy lets Watch add games during a tick without waiting for the
                // polling to finish.
                gs = new List<Game>(games);
            }
            foreach (Game game in gs)
            {
                int polled = 0;
                try
                {
                    lock (game)
                    {
                        polled = game.Core.PollTimers();
                    }
                }
                catch (Exception e)
                {
                    LogUtil.game.Warn("An exception was thrown by a TimerTask. " + e);
                    Dao.Rollback();
                    Dao.SafeCloseEntityManager();
                }
                finally
                {
                    // polled stays 0 when PollTimers threw, so the close done in the catch block
                    // isn't repeated here.
                    if (polled > 0)
                    {
                        Dao.SafeCloseEntityManager();
                    }
                }
                if (game.IsGameOver() && game.Core.Timers.PendingCount() == 0)
                {
                    lock (games)
                    {
                        games.Remove(game);
                    }
                }
            }
        }
    }
}
