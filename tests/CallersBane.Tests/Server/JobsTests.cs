using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>
    /// The server: the JOBS role's threads run on start (the seed's jobs rows are due) and
    /// do their work on the store, which the test reads after the server has stopped.
    /// </summary>
    public class JobsTests
    {
        private static readonly string[] Jobs = { "store_idols", "rating_decay", "moderator_service", "weekly_winners", "tower_generation", "daily_trial" };

        [Fact]
        public void TheJobsRunOnStartAndChangeTheStore()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cb-jobs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string fixtures = Path.Combine(dir, "jobs.sql");
            File.WriteAllText(fixtures,
                "INSERT INTO `profiles` (`id`,`uuid`,`user_uuid`,`name`,`admin_role`,`created`) VALUES (400,'high','high','Highflyer','None','2024-01-01 00:00:00'),(401,'low','low','Lowrider','None','2024-01-01 00:00:00');\n" +
                "INSERT INTO `profile_data` (`profile_id`,`gold`,`real_quick`,`real_ranked`,`alpha_ranked`) VALUES (400,0,1500,1700,1.0),(401,0,1500,1300,0.5);\n" +
                "INSERT INTO `mutes` VALUES (400,'2020-01-01 00:00:00',0),(401,'2999-01-01 00:00:00',0);\n" +
                "INSERT INTO `custom_game` (`id`,`name`,`profile_id`,`code`,`single_player`,`compile_success`) VALUES (900,'Plain',400,'difficulty(easy);starts(P1)',1,0),(901,'Broken',400,'noSuchFunction(1)',1,1);\n");
            try
            {
                using (var server = ServerProcess.Start(dir, "-Ddb.fixtures=" + fixtures))
                {
                    using var http = new HttpClient();
                    var clock = Stopwatch.StartNew();
                    string timings;
                    while (!Jobs.All((timings = http.GetStringAsync("http://127.0.0.1:" + server.HttpPort + "/performance/messages").Result).Contains) && clock.ElapsedMilliseconds < 30000)
                        Thread.Sleep(200);
                    Assert.All(Jobs, job => Assert.Contains("job_" + job + ":", timings));

                    // The stats thread ranks the players of the store for the lobby.
                    using var client = server.SignInNew("stats");
                    client.Send("OverallStats");
                    Assert.Equal("Highflyer", client.WaitFor("OverallStats")["topRanked"][0]["name"].ToString());
                    Assert.Equal(0, server.Stop());
                }

                var jobs = ToolsTests.Rows(dir, "jobs");
                Assert.All(jobs, job => Assert.True((long)job["trigger_count"] >= 1));
                Assert.All(jobs, job => Assert.NotNull(job["next_update"]));

                // Ratings decay by a twentieth toward 1500.
                var ratings = ToolsTests.Rows(dir, "profile_data").ToDictionary(r => Convert.ToInt32(r["profile_id"]), r => Convert.ToInt32(r["real_ranked"]));
                Assert.Equal(1690, ratings[400]);
                Assert.Equal(1310, ratings[401]);
                // Only the mute that has run out is deleted.
                Assert.Equal(new[] { 401L }, ToolsTests.Rows(dir, "mutes").Select(r => (long)r["profile_id"]));
                // Two store idols are on sale until the job's next run.
                var idols = ToolsTests.Rows(dir, "store_items").Where(r => (string)r["item_type"] == "IDOL").ToList();
                Assert.Equal(2, idols.Count);
                Assert.All(idols, idol => Assert.NotNull(idol["expires"]));
                // The daily trial takes one unused trial of each difficulty into its tower level.
                var used = ToolsTests.Rows(dir, "tower_daily").Where(r => r["date_used"] != null).ToList();
                Assert.Equal(new[] { "EASY", "HARD", "MEDIUM" }, used.Select(r => (string)r["difficulty"]).OrderBy(d => d));
                var pipes = ToolsTests.Rows(dir, "setup_pipes").Select(r => (string)r["code"]).ToList();
                Assert.All(used, trial => Assert.Contains((string)trial["code"], pipes));
                // The custom games are compiled again on start.
                var compiled = ToolsTests.Rows(dir, "custom_game").ToDictionary(r => Convert.ToInt32(r["id"]), r => r["compile_success"]);
                Assert.Equal(1L, compiled[900]);
                Assert.Equal(0L, compiled[901]);
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }
    }
}
