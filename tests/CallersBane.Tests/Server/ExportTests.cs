/*
 * Runs the server in its one-shot export modes through ToolsTests.Run and checks the exit code,
 * console output and the files written. Each test instance gets its own temp folder, which the
 * constructor creates and Dispose removes; an IOException during removal is ignored. The seed test
 * then starts a full server on the exported files to show that they load. The competitive tests
 * load SQL fixtures into an in-memory store and read the JSON back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>The server's one-shot modes: export.seed and export.competitive.</summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so with a new GUID each test gets a folder of
        /// its own.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "cb-export-" + Guid.NewGuid().ToString("N"));

        public ExportTests() => Directory.CreateDirectory(work);

        public void Dispose() { try { Directory.Delete(work, true); } catch (IOException) { } }

        [Fact]
        public void AnExportedSeedStartsAServerTheWayTheOfflineServerOpensIt()
        {
            string seed = Path.Combine(work, "offline");
            var (code, output) = ToolsTests.Run(work, "-Ddb.dump=" + ServerProcess.SeedDir(), "-Dexport.seed=" + seed);
            Assert.Equal(0, code);
            Assert.Contains("store seed written to", output);
            // The export writes only into the seed folder and creates no data folder in the
            // working directory.
            Assert.False(Directory.Exists(Path.Combine(work, "data")));

            // The offline server copies the two files into its db folder and names it as db.dir and db.blobdir.
            string db = Path.Combine(work, "db");
            Directory.CreateDirectory(db);
            foreach (string file in new[] { "store.snapshot", "store.blobs" }) File.Copy(Path.Combine(seed, file), Path.Combine(db, file));
            // The SQL dump is still passed, yet the output must say persisted data, which shows
            // the copied snapshot is what the server loaded.
            using var server = ServerProcess.Start(db, "-Ddb.blobdir=" + db, "-Ddb.dump=" + Path.Combine(ServerProcess.SeedDir(), "database.sql"), "-Dtimezone=UTC");
            Assert.Contains("(persisted data)", server.Output);
            using var http = new HttpClient();
            byte[] image = http.GetByteArrayAsync("http://127.0.0.1:" + server.HttpPort + "/img/1").Result;
            // Hex strings turn a byte search into a substring check: the served image must occur
            // inside the exported blob file.
            Assert.Contains(Convert.ToHexString(image), Convert.ToHexString(File.ReadAllBytes(Path.Combine(seed, "store.blobs"))));
            using var player = server.SignInNew("offline");
        }

        [Fact]
        public void TheCompetitiveExportListsTheRecordedGamesWithTheirPlayersAndCards()
        {
            string fixtures = Path.Combine(work, "games.sql");
            // Two profiles and one ranked game whose card row belongs to profile 501, the black
            // player. The winner value 1 is expected to come out as "black".
            File.WriteAllText(fixtures,
                "INSERT INTO `profiles` (`id`,`uuid`,`user_uuid`,`name`,`admin_role`,`created`) VALUES (500,'w','w','Whitehand','None','2024-01-01 00:00:00'),(501,'b','b','Blackfoot','None','2024-01-01 00:00:00');\n" +
                "INSERT INTO `competitive_games` (`game_id`,`kind`,`started_at`,`ended_at`,`rounds`,`white_profile_id`,`black_profile_id`,`white_rating_before`,`black_rating_before`,`white_rating_after`,`black_rating_after`,`winner`,`end_reason`,`build_id`) " +
                "VALUES (77,'RANKED',1000,2000,9,500,501,1500,1500,1516,1484,1,'IDOL_KILL','b1');\n" +
                "INSERT INTO `competitive_game_cards` VALUES (77,501,3,3,2,1,0);\n");
            string output = Path.Combine(work, "out", "competitive.json");
            // The seed dump supplies the card types, which is why cardTypes[0] can be checked by
            // name below.
            var run = ToolsTests.Run(work, "-Ddb.inmemory=true", "-Ddb.dump=" + ServerProcess.SeedDir(), "-Ddb.fixtures=" + fixtures, "-Dexport.competitive=" + output);
            Assert.Equal(0, run.code);

            var export = JsonNode.Parse(File.ReadAllText(output));
            var game = export["games"].AsArray().Single();
            Assert.Equal(77, (int)game["gameId"]);
            Assert.Equal("black", game["winner"].ToString());
            Assert.Equal(3, (int)game["black"]["cards"][0]["type"]);
            // White has no card rows, so its cards list is present but empty.
            Assert.Empty(game["white"]["cards"].AsArray());
            Assert.Equal(new[] { "Whitehand", "Blackfoot" }, export["profiles"].AsArray().Select(p => p["name"].ToString()));
            Assert.Equal("Ragged Wolf", export["cardTypes"][0]["name"].ToString());
        }

        [Fact]
        public void TheCompetitiveExportLeavesAMissingWinnerNull()
        {
            string fixtures = Path.Combine(work, "games.sql");
            // Only the required columns are filled and winner is NULL; the export must keep it
            // null rather than pick a side.
            File.WriteAllText(fixtures,
                "INSERT INTO `profiles` (`id`,`uuid`,`user_uuid`,`name`,`admin_role`,`created`) VALUES (500,'w','w','Whitehand','None','2024-01-01 00:00:00'),(501,'b','b','Blackfoot','None','2024-01-01 00:00:00');\n" +
                "INSERT INTO `competitive_games` (`game_id`,`kind`,`white_profile_id`,`black_profile_id`,`winner`) VALUES (78,'RANKED',500,501,NULL);\n");
            string output = Path.Combine(work, "out", "competitive.json");
            var run = ToolsTests.Run(work, "-Ddb.inmemory=true", "-Ddb.dump=" + ServerProcess.SeedDir(), "-Ddb.fixtures=" + fixtures, "-Dexport.competitive=" + output);
            Assert.Equal(0, run.code);

            // The JsonNode indexer gives null both for a JSON null and for a missing key, so this
            // accepts either form.
            Assert.Null(JsonNode.Parse(File.ReadAllText(output))["games"][0]["winner"]);
        }

        [Fact]
        public void TheCompetitiveExportNeedsAStoreInDbDir()
        {
            // db.dir names a folder that does not exist, so the mode must exit non-zero with a
            // message.
            var (code, output) = ToolsTests.Run(work, "-Ddb.dir=" + Path.Combine(work, "none"), "-Dexport.competitive=" + Path.Combine(work, "c.json"));
            Assert.NotEqual(0, code);
            Assert.Contains("No store in", output);
        }
    }
}
