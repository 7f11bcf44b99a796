/*
 * Fills a lobby statistics snapshot from the stats, server and weekly winner sources and returns
 * it as the reply.
 */
using System.Collections.Generic;
using platform.model.entity;
using platform.model.entity.lab;
using platform.service;

namespace platform.message.lobby
{
    using Server = platform.model.entity.Server;
    public class OverallStats : LobbyMessage
    {
        public string serverName;
        public long loginsLast24h;
        public List<ProfileRating> topRanked;
        public int nrOfProfiles;
        public List<WeeklyWinner> weeklyWinners;
        public List<LabEntryInfo> topLabEntries;

        public override platform.message.Message Handle()
        {
            loginsLast24h = StatsService.LoginsLast24h();
            topRanked = StatsService.TopRanked();
            // nrOfProfiles takes the total connection count across servers, not a count of
            // profiles.
            nrOfProfiles = ServersService.TotalConnections();
            // The server name comes from the server record matching this process's config id.
            serverName = Server.FindByConfigId().Name();
            weeklyWinners = WeeklyWinner.GetActiveWinners();
            topLabEntries = StatsService.TopLabEntries();
            return this;
        }
    }
}
