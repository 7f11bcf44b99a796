/*
 * Starts two server processes on loopback, each with its own temporary folder and fixture SQL,
 * both given the same relay key. Node A's fixtures place the profile on node B at B's game port,
 * so a whisper sent on A must reach the client signed in on B. A relay wrapper with the wrong key
 * must then be refused by B.
 */
using System;
using System.IO;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>
    /// The server: two nodes on loopback, each its own process and store, with the same
    /// relay.key. Node A knows from its servers and server_profiles rows that a profile is signed
    /// in on node B, and relays a whisper to it over B's game port.
    /// </summary>
    public class RelayTests
    {
        /// <summary>
        /// Passed to both nodes; a relay wrapper is only delivered when its key matches this one.
        /// </summary>
        private const string Key = "-Drelay.key=test-cluster-key";

        /// <summary>
        /// Writes the SQL into the node's folder and returns the setting that loads it as fixtures.
        /// </summary>
        private static string Fixtures(string dir, string sql)
        {
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "relay.sql");
            File.WriteAllText(file, sql);
            return "-Ddb.fixtures=" + file;
        }

        private static string Profile(int id, string name) =>
            "INSERT INTO `profiles` (`id`,`uuid`,`user_uuid`,`name`,`admin_role`,`created`) VALUES (" + id + ",'" + name + "','" + name + "','" + name + "','None','2024-01-01 00:00:00');\n";

        private static string Node(string id, int port) =>
            "INSERT INTO `servers` (`id`,`name`,`roles`,`cluster`,`ip`,`port`,`connection_count`,`average_load`,`last_update`,`version`) VALUES ('" + id + "','" + id + "','LOBBY,GAME','local','127.0.0.1'," + port + ",0,0.0,'2024-01-01 00:00:00','3.0.0');\n";

        [Fact]
        public void AWhisperOnOneNodeReachesAProfileSignedInOnTheOther()
        {
            string dirB = Path.Combine(Path.GetTempPath(), "cb-relay-b-" + Guid.NewGuid().ToString("N"));
            string dirA = Path.Combine(Path.GetTempPath(), "cb-relay-a-" + Guid.NewGuid().ToString("N"));
            // The stored password is a bcrypt hash of what the client sends, the SHA-256 hex from
            // ServerProcess.Hash.
            string account = "INSERT INTO `accounts` VALUES (300,'" + org.mindrot.jbcrypt.BCrypt.Hashpw(ServerProcess.Hash("password1"), org.mindrot.jbcrypt.BCrypt.Gensalt()) + "');\n";
            using var nodeB = ServerProcess.Start(dirB, Key, "-Dscrolls.node.id=node-b", Fixtures(dirB, Node("node-b", 0) + Profile(300, "Faraway") + account));
            // A learns node-b's real port only once B has started, so B is started first.
            using var nodeA = ServerProcess.Start(dirA, Key, Fixtures(dirA, Node("node-b", nodeB.Port) + Profile(300, "Faraway") +
                "INSERT INTO `server_profiles` VALUES ('Faraway','LOBBY','node-b',NULL);\n"));
            try
            {
                using var faraway = nodeB.Connect();
                faraway.SignIn("Faraway", "password1");
                using var sender = nodeA.SignInNew("sender");
                sender.Send("Whisper", new { toProfileName = "Faraway", text = "hello from node A" });
                var whisper = faraway.WaitFor("Whisper");
                Assert.Equal("hello from node A", whisper?["text"]?.ToString());
                Assert.Equal(sender.Name, whisper["from"].ToString());

                // A wrapper that does not carry the cluster's key is refused and never delivered.
                using var forger = nodeB.Connect();
                // Sent by hand with a wrong key; the server log is checked for the refusal.
                forger.Send("RelayToProfileWrapperMessage", new { key = "guess", toProfileId = 300, messageStr = "{\"msg\":\"Whisper\",\"from\":\"x\",\"text\":\"forged\"}" });
                Assert.Null(faraway.WaitFor("Whisper", 3000));
                Assert.Contains("non authorized relay wrapper", nodeB.Output);
            }
            finally
            {
                nodeA.Dispose();
                nodeB.Dispose();
                // Both servers are stopped before their folders go; Start was handed these
                // folders, so ServerProcess does not delete them itself.
                foreach (string dir in new[] { dirA, dirB }) try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }
    }
}
