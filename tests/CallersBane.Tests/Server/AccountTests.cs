/*
 * Tests the server's accounts over its TCP protocol, using the ServerProcess shared by the
 * "Server" collection. The tests cover registering, signing in and the data sent after it, and
 * failed sign-ins. They also cover displacement by a second sign-in, sign-out, password changes,
 * and a stop and restart that reads the store back. Most tests make fresh players through
 * SignInNew so they can share the running server. The last test starts its own ServerProcess, so
 * stopping it leaves the shared one up.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>The server: its start and store, and accounts, over its TCP protocol.</summary>
    [Collection("Server")]
    public class AccountTests
    {
        /// <summary>
        /// The server shared by the collection's tests, handed in through the constructor.
        /// </summary>
        private readonly ServerProcess server;

        public AccountTests(ServerProcess server) => this.server = server;

        /// <summary>
        /// The reply's msg field, or null if the reply is null or has no msg.
        /// </summary>
        private static string Msg(JsonObject m) => m?["msg"]?.ToString();

        [Fact]
        public void RegistersSignsInAndGetsProfileCardTypesAndLibrary()
        {
            using var client = server.Connect();
            // The server announces its roles first, and LOBBY must be among them before anything
            // is sent.
            Assert.Contains("LOBBY", client.WaitFor("ServerInfo")["roles"].ToString());
            Assert.Equal("Ok", Msg(client.Request("RegisterAccount", new { username = "Newcomer", password = ServerProcess.Hash("secret123") })));
            // Names are unique regardless of case.
            Assert.Equal("Username already exists.", client.Request("RegisterAccount", new { username = "newcomer", password = ServerProcess.Hash("x") })["info"].ToString());

            // Signs in with the name given in the email field and in another case than registered,
            // so the name match ignores case.
            client.Send("FirstConnect", new { email = "newcomer", password = ServerProcess.Hash("secret123") });
            Assert.NotEmpty(client.WaitFor("CardTypes")["cardTypes"].AsArray());
            Assert.Equal("Newcomer", client.WaitFor("ProfileInfo")["profile"]["name"].ToString());
            Assert.Equal("FirstConnect", client.WaitFor("Ok")["op"].ToString());

            // Joining the lobby is what brings the profile data, with a gold above zero.
            Assert.Equal("Ok", Msg(client.Request("JoinLobby")));
            Assert.True((int)client.WaitFor("ProfileDataInfo")["profileData"]["gold"] > 0);
            // The first sign-in grants the starter deck.
            client.Send("LibraryView");
            Assert.NotEmpty(client.WaitFor("LibraryView")["cards"].AsArray());
            // Ping is answered with a time field.
            client.Send("Ping");
            Assert.NotNull(client.WaitFor("Ping")["time"]);
        }

        [Fact]
        public void AWrongPasswordOrNameFailsAlikeAndNothingElseIsServedBeforeSignIn()
        {
            using var player = server.SignInNew();
            using var client = server.Connect();
            var wrong = client.Request("Connect", new { email = player.Name, password = ServerProcess.Hash("not-it") });
            Assert.Equal("Fail", Msg(wrong));
            // A wrong password on a real name and an unknown name get the same info text, so the
            // reply tells nothing about which names exist.
            Assert.Equal(wrong["info"].ToString(), client.Request("FirstConnect", new { email = "nobody_here", password = ServerProcess.Hash("password1") })["info"].ToString());
            // Before a successful sign-in Ping is still answered, but JoinLobby is met with
            // FatalFail.
            client.Send("Ping");
            Assert.NotNull(client.WaitFor("Ping"));
            client.Send("JoinLobby");
            Assert.NotNull(client.WaitFor("FatalFail"));
        }

        [Fact]
        public void SignOutEndsTheSessionAndASecondSignInDisplacesTheFirst()
        {
            using var first = server.SignInNew();
            using var second = server.Connect();
            // password1 is the password the SignInNew players have, as the other tests use it too.
            Assert.Equal("Ok", Msg(second.Request("Connect", new { email = first.Name, password = ServerProcess.Hash("password1") })));
            // The first client is told that it was displaced by the new session.
            Assert.Equal("The user is already logged in from another client.", first.WaitFor("Fail")["info"].ToString());

            Assert.Equal("Ok", Msg(second.Request("SignOut")));
            // After SignOut the server closes the connection, so a Ping gets no answer within 5 s.
            Assert.Null(second.WaitFor("Ping", 5000));
            Assert.True(second.Closed);
            using var again = server.Connect();
            again.SignIn(first.Name, "password1");
        }

        [Fact]
        public void SetPasswordNeedsTheCurrentOneAndOnlyAnAdminResetsAnother()
        {
            using var player = server.SignInNew();
            // A wrong current password is refused, and a plain player may not use ResetPassword
            // even on their own name.
            Assert.Equal("Fail", Msg(player.Request("SetPassword", new { password = ServerProcess.Hash("wrong"), newPassword = ServerProcess.Hash("second1") })));
            Assert.Equal("Ok", Msg(player.Request("SetPassword", new { password = ServerProcess.Hash("password1"), newPassword = ServerProcess.Hash("second1") })));
            Assert.Equal("Fail", Msg(player.Request("ResetPassword", new { username = player.Name, password = ServerProcess.Hash("third1") })));
            // The old password no longer signs in after the change.
            using (var old = server.Connect())
                Assert.Equal("Fail", Msg(old.Request("Connect", new { email = player.Name, password = ServerProcess.Hash("password1") })));

            using var admin = server.Connect();
            admin.SignIn(ServerProcess.Admin, ServerProcess.AdminPassword);
            // An admin's reset works, and the upper-cased name still finds the account.
            Assert.Equal("Ok", Msg(admin.Request("ResetPassword", new { username = player.Name.ToUpperInvariant(), password = ServerProcess.Hash("third1") })));
            player.Request("SignOut");
            using var back = server.Connect();
            back.SignIn(player.Name, "third1");
        }

        [Fact]
        public void CtrlCStopsCleanlyAndASecondStartReadsTheStore()
        {
            string name;
            // Its own server, separate from the shared one, because this test stops it.
            using (var first = new ServerProcess())
            {
                using (var player = first.SignInNew("keeper")) name = player.Name;
                // Stop returns the process exit code; 0 together with "server stopped" in the
                // output shows a clean stop.
                Assert.Equal(0, first.Stop());
                Assert.Contains("server stopped", first.Output);
                // The second server starts on the first one's store folder, says it read persisted
                // data, and accepts the old account.
                using var second = ServerProcess.Start(first.DbDir);
                Assert.Contains("persisted data", second.Output);
                using var back = second.Connect();
                back.SignIn(name, "password1");
            }
        }
    }
}
