/*
 * Keeps a periodically refreshed snapshot of server statistics in static fields that the public
 * getters return directly: the login count for the last 24 hours, the top 100 ranked players and
 * the top lab decks. Init starts a background thread that runs a pass every 30 seconds. Each pass
 * opens an entity manager, recomputes the stats, refreshes the cached weekly winners' spectatable
 * games and closes the manager again. A failed pass is logged, and the loop tries again on the
 * next cycle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using platform.model.entity;
using platform.model.entity.lab;
using platform.service.lab;
using platform.service.spectate;
using platform.util;
using platform.message.lobby;
using platform.service.server;
using platform.message;

namespace platform.service
{
    public class StatsService
    {
        private static long               loginsLast24h;
        /// <summary>
        /// Reassigned on every refresh rather than edited in place, so a caller holding an earlier
        /// list keeps that list until it asks again.
        /// </summary>
        private static List<ProfileRating> topRanked = new List<ProfileRating>();
        private static List<LabEntryInfo>  topLabEntries = new List<LabEntryInfo>();

        public static void Init()
        {
            new StatsUpdateThread().Start();
        }

        public static long LoginsLast24h()
        {
            return loginsLast24h;
        }

        public static List<ProfileRating> TopRanked()
        {
            return topRanked;
        }

        public static List<LabEntryInfo> TopLabEntries()
        {
            return topLabEntries;
        }

        private static void UpdateStats()
        {
            loginsLast24h = Profile.CountLogins(24); //how many logged in last 24 hours
            topRanked = ProfileData.GetTopRanked(100);
            foreach (var rating in topRanked)
            {
                // Each rating is tagged with the id of a game the player can be spectated in,
                // looked up by player name.
                rating.gameId = SpectatableGameRegistry.GetGameIdForPlayerName(rating.name);
            }
            topLabEntries = LabService.GetTopDecks();
        }

        private class StatsUpdateThread
        {
            private readonly Thread thread;

            public StatsUpdateThread()
            {
                // Marked as a background thread, so it does not keep the process alive on
                // shutdown.
                thread = new Thread(Run) { IsBackground = true, Name = "ServerUpdateThread" };
            }

            public void Start()
            {
                thread.Start();
            }

            public void Run()
            {
                while (true)
                {
                    RunOnce();
                    try
                    {
                        // An interrupt only cuts the 30-second wait short; the loop then starts
                        // the next pass at once.
                        Thread.Sleep(30 * 1000);
                    }
                    catch (ThreadInterruptedException e) { } //do nothing
                }
            }

            public void RunOnce()
            {
                try
                {
                    // The entity manager is opened before any database work and closed in the
                    // finally block, so it is released even when an update throws.
                    Dao.EntityManager();
                    UpdateStats();
                    WeeklyWinner.UpdateCachedWinnersSpectatableGames();
                }
                catch (Exception e)
                {
                    LogUtil.game.Error("Exception in StatsUpdateThread", e);
                }
                finally
                {
                    Dao.SafeCloseEntityManager();
                }
            }


        }
    }
}
