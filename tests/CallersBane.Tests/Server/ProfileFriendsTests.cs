/*
 * Drives the shared server over its TCP protocol to check avatars and idols, profile pages,
 * achievements, friend requests, friends and blocking. Each test signs in fresh accounts through
 * SignInNew, so tests sharing one server never reuse a name. Ask first drops any already-received
 * copies of the message it is about to request, then sends it and takes either the reply of that
 * name or a Fail or FatalFail whose op names it. GameClient.Request waits only for Ok or Fail with
 * a matching op.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>The server: profile, avatar and idols, achievements, friends and ignores, over its TCP protocol.</summary>
    [Collection("Server")]
    public class ProfileFriendsTests
    {
        /// <summary>
        /// The one server of the "Server" collection, shared by every test class in it; state such
        /// as accounts persists between tests.
        /// </summary>
        private readonly ServerProcess server;

        public ProfileFriendsTests(ServerProcess server) => this.server = server;

        /// <summary>
        /// Null-conditional throughout, so a null message (WaitFor timing out) gives null instead
        /// of throwing.
        /// </summary>
        internal static string Msg(JsonObject m) => m?["msg"]?.ToString();

        /// <summary>Sends msg and waits for its answer: the message of that name, or the Fail of it (older ones of that name are dropped first).</summary>
        internal static JsonObject Ask(GameClient c, string msg, object fields = null)
        {
            // A zero timeout makes Read return false as soon as no complete frame is buffered, so
            // this drains only matching messages already received; pushes still in flight are not
            // waited for.
            while (c.WaitFor(msg, 0) != null) { }
            c.Send(msg, fields);
            // Operator precedence groups this as: same name, or (Fail/FatalFail and op equal to
            // msg), so a failure about another request is not taken.
            return c.WaitFor(m => Msg(m) == msg || Msg(m) is "Fail" or "FatalFail" && m["op"]?.ToString() == msg);
        }

        /// <summary>
        /// Takes the ProfileInfo the server pushed during sign-in out of the pending list.
        /// </summary>
        private static int Id(GameClient c) => (int)c.WaitFor("ProfileInfo")["profile"]["id"];

        /// <summary>
        /// Each entry of the named array holds a nested profile object; only its name is kept, in
        /// server order.
        /// </summary>
        private static string[] Names(JsonObject m, string list) => m[list].AsArray().Select(p => p["profile"]["name"].ToString()).ToArray();

        [Fact]
        public void AvatarAndIdolsAreSavedAndShownOnTheProfilePages()
        {
            using var me = server.SignInNew("face");
            using var other = server.SignInNew("face");
            int otherId = Id(other);
            var heads = Ask(me, "AvatarTypes")["types"].AsArray().Where(t => t["part"].ToString() == "HEAD").ToList();
            var common = Ask(me, "IdolTypes")["types"].AsArray().First(t => t["type"].ToString() == "COMMON");
            // At least one non-common head must exist, because LockedAvatarPartsAndIdolsAreRefused
            // picks its locked head the same way.
            Assert.Contains(heads, t => t["type"].ToString() != "COMMON");

            // Part ids 1 to 5 are accepted for a new account; the page checks below read armFront
            // = 5 back.
            Assert.Equal("Ok", Msg(me.Request("AvatarSave", new { head = 1, body = 2, leg = 3, armBack = 4, armFront = 5 })));
            short idol = (short)common["id"];
            Assert.Equal("Ok", Msg(me.Request("IdolSetupSave", new { idolTypes = new[] { idol, idol, idol, idol, idol } })));
            Assert.Equal(new[] { idol, idol, idol, idol, idol }, Ask(me, "GetIdolSetup")["idolTypes"].AsArray().Select(i => (short)i).ToArray());
            // Gold is read through the same Ask path; a new account is expected to start with
            // some.
            Assert.True((int)Ask(me, "ProfileDataInfo")["profileData"]["gold"] > 0);

            var page = Ask(me, "ProfilePageInfo");
            Assert.Equal(me.Name, page["name"].ToString());
            Assert.Equal(5, (int)page["avatar"]["armFront"]);
            // idol5 is the fifth slot of the five saved above.
            Assert.Equal(idol, (short)page["idols"]["idol5"]);
            Assert.NotNull(page["unlockedAvatarTypes"]);
            var theirs = Ask(me, "ProfilePageInfo", new { profileId = otherId });
            Assert.Equal(other.Name, theirs["name"].ToString());
            // Unlocked avatar types are shown only on one's own page, and left out for another
            // player's.
            Assert.Null(theirs["unlockedAvatarTypes"]);
            Assert.Equal("Fail", Msg(Ask(me, "ProfilePageInfo", new { profileId = 999999 })));
        }

        [Fact]
        public void TheIdolSetupIsAnsweredBeforeTheLobbyIsJoined()
        {
            // A bare connection: no JoinLobby is sent, so the idol setup must be answered after
            // FirstConnect alone.
            using var me = server.Connect();
            // The server's port in the name keeps it unique for each server run.
            string name = "idols" + server.Port;
            Assert.Equal("Ok", Msg(me.Request("RegisterAccount", new { username = name, password = ServerProcess.Hash("password1") })));
            Assert.Equal("Ok", Msg(me.Request("FirstConnect", new { email = name, password = ServerProcess.Hash("password1") })));
            Assert.Equal(5, Ask(me, "GetIdolSetup")["idolTypes"].AsArray().Count);
        }

        [Fact]
        public void LockedAvatarPartsAndIdolsAreRefused()
        {
            using var me = server.SignInNew("locked");
            var types = Ask(me, "AvatarTypes")["types"].AsArray();
            int lockedHead = (int)types.First(t => t["part"].ToString() == "HEAD" && t["type"].ToString() != "COMMON")["id"];
            short lockedIdol = (short)Ask(me, "IdolTypes")["types"].AsArray().First(t => t["type"].ToString() != "COMMON")["id"];
            Assert.Contains("locked", me.Request("AvatarSave", new { head = lockedHead, body = 2, leg = 3, armBack = 4, armFront = 5 })["info"].ToString());
            // Id 2 is accepted as a body above; offered as a head it must be refused with a
            // message about the part type.
            Assert.Contains("part type", me.Request("AvatarSave", new { head = 2, body = 2, leg = 3, armBack = 4, armFront = 5 })["info"].ToString());
            Assert.Contains("locked", me.Request("IdolSetupSave", new { idolTypes = Enumerable.Repeat(lockedIdol, 5) })["info"].ToString());
        }

        [Fact]
        public void AnAchievementUnlockedIsPushedAndListed()
        {
            using var me = server.SignInNew("achiever");
            var types = Ask(me, "AchievementTypes")["achievementTypes"].AsArray();
            Assert.Empty(Ask(me, "GetUnlockedAchievements")["unlockedAchievementIds"].AsArray());
            // Send instead of Request: the test waits for the pushed AchievementUnlocked, and the
            // Ok stays pending unread.
            me.Send("AvatarSave", new { head = 1, body = 2, leg = 3, armBack = 4, armFront = 5 });
            short unlocked = (short)me.WaitFor("AchievementUnlocked")["typeId"];
            Assert.Contains(types, t => (short)t["id"] == unlocked);
            // Exactly one achievement is unlocked, the one just pushed.
            Assert.Equal(new[] { unlocked }, Ask(me, "GetUnlockedAchievements")["unlockedAchievementIds"].AsArray().Select(i => (short)i));
            Assert.Contains(unlocked, Ask(me, "ProfilePageInfo")["unlockedAchievementTypes"].AsArray().Select(i => (short)i));
        }

        [Fact]
        public void AFriendRequestAcceptedMakesFriendsWhoSeeEachOtherComeAndGo()
        {
            using var a = server.SignInNew("pal");
            // No using here: b is closed explicitly below to make it go offline.
            var b = server.SignInNew("pal");
            Assert.Equal("Ok", Msg(a.Request("SendFriendRequest", new { profileName = b.Name })));
            var update = b.WaitFor("FriendRequestUpdate")["request"];
            Assert.Equal(a.Name, update["from"]["profile"]["name"].ToString());
            string id = update["request"]["id"].ToString();
            Assert.Equal(id, Ask(b, "GetFriendRequests")["requests"][0]["request"]["id"].ToString());
            // Only the receiver can accept; to the sender the request does not exist.
            Assert.Equal("No such friend request.", a.Request("AcceptFriendRequest", new { requestId = id })["info"].ToString());

            Assert.Equal("Ok", Msg(b.Request("AcceptFriendRequest", new { requestId = id })));
            // The sender learns of the acceptance through a pushed update whose status is
            // ACCEPTED.
            Assert.NotNull(a.WaitFor(m => Msg(m) == "FriendRequestUpdate" && m["request"]["request"]["status"].ToString() == "ACCEPTED"));
            Assert.Equal(new[] { b.Name }, Names(Ask(a, "GetFriends"), "friends"));
            Assert.Equal(new[] { a.Name }, Names(Ask(b, "GetFriends"), "friends"));
            // An accepted request is no longer listed as pending.
            Assert.Empty(Ask(b, "GetFriendRequests")["requests"].AsArray());
            a.Send("RoomEnter", new { roomName = "pals-" + a.Name });
            // The chat command's answer comes back as a CliResponse, listing each friend after the
            // room it is in.
            a.Send("RoomChatMessage", new { roomName = "pals-" + a.Name, text = "/friend list" });
            Assert.Contains("[Lobby] " + b.Name, a.WaitFor("CliResponse")["text"].ToString());

            // Closing the connection makes the server push a FriendUpdate with no onlineState.
            b.Dispose();
            var gone = a.WaitFor("FriendUpdate")["friend"];
            Assert.Equal(b.Name, gone["profile"]["name"].ToString());
            Assert.Null(gone["onlineState"]);
            using var back = server.Connect();
            back.SignIn(b.Name, "password1");
            // Signing the same account in on a new connection pushes its state again, now LOBBY.
            Assert.Equal("LOBBY", a.WaitFor("FriendUpdate")["friend"]["onlineState"].ToString());

            Assert.Equal("Ok", Msg(a.Request("RemoveFriend", new { profileName = b.Name })));
            Assert.Empty(Ask(a, "GetFriends")["friends"].AsArray());
            // Removal is mutual: the other side's list empties too.
            Assert.Empty(Ask(back, "GetFriends")["friends"].AsArray());
        }

        [Fact]
        public void AFriendRequestToOneselfOrToAPlayerWhoIgnoresTheSenderGoesNowhere()
        {
            using var a = server.SignInNew("asker");
            using var b = server.SignInNew("ignorer");
            Assert.Equal("Fail", Msg(a.Request("SendFriendRequest", new { profileName = a.Name })));
            // Blocking oneself is refused just as befriending oneself is.
            Assert.Equal("Fail", Msg(a.Request("BlockPerson", new { profileName = a.Name })));

            Assert.Equal("Ok", Msg(b.Request("BlockPerson", new { profileName = a.Name })));
            Assert.Equal(new[] { a.Name }, Ask(b, "GetBlockedPersons")["blocked"].AsArray().Select(n => n.ToString()));
            b.Send("RoomEnter", new { roomName = "ignore-" + b.Name });
            b.Send("RoomChatMessage", new { roomName = "ignore-" + b.Name, text = "/ignore list" });
            Assert.Contains(a.Name, b.WaitFor("CliResponse")["text"].ToString());
            // The sender still gets Ok, so it cannot tell it is ignored; no request is stored and
            // nothing is pushed within 500 ms.
            Assert.Equal("Ok", Msg(a.Request("SendFriendRequest", new { profileName = b.Name })));
            Assert.Empty(Ask(b, "GetFriendRequests")["requests"].AsArray());
            Assert.Null(b.WaitFor("FriendRequestUpdate", 500));

            Assert.Equal("Ok", Msg(b.Request("UnblockPerson", new { profileName = a.Name })));
            Assert.Empty(Ask(b, "GetBlockedPersons")["blocked"].AsArray());
            // After unblocking, the same request goes through and is the only one listed.
            Assert.Equal("Ok", Msg(a.Request("SendFriendRequest", new { profileName = b.Name })));
            Assert.Single(Ask(b, "GetFriendRequests")["requests"].AsArray());
        }
    }
}
