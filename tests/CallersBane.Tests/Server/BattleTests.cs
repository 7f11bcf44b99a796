/*
 * Drives battles on a running game server through GameClient messages and checks the answers and
 * effects that come back. Each test uses StartBattle to send a lobby request, follow the
 * BattleRedirect back to this same server and join, then follows turns and the game's end by
 * reading NewEffects messages through Effect and WaitForEffect. PlayTurn plays a whole turn from
 * the hand and the server's card info. Effect and PlayTurn are internal, and CampaignHostTests
 * reuses Effect. The server process is shared through the xUnit "Server" collection, so most tests
 * sign in a new account of their own.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>The server: single-player battles against the AI, over its TCP protocol.</summary>
    [Collection("Server")]
    public class BattleTests
    {
        private readonly ServerProcess server;

        /// <summary>
        /// xUnit hands in the shared server, so every test talks to the same process and port.
        /// </summary>
        public BattleTests(ServerProcess server) => this.server = server;

        /// <summary>
        /// Null-safe at both steps: a null message or one without a msg field gives null, so
        /// comparisons against it are false and never throw.
        /// </summary>
        private static string Msg(JsonObject m) => m?["msg"]?.ToString();

        /// <summary>The first effect of that name in a NewEffects message, or null.</summary>
        internal static JsonObject Effect(JsonObject m, string name) =>
            Msg(m) == "NewEffects" ? m["effects"].AsArray().Select(e => e[name] as JsonObject).FirstOrDefault(e => e != null) : null;

        /// <summary>Asks for a battle as the lobby does, follows the redirect (this server) and joins it: its GameInfo.</summary>
        private JsonObject StartBattle(GameClient player, string msg, object fields, string gameType)
        {
            player.Send(msg, fields);
            // A Fail counts only if its op names this request, so a refusal ends the wait at once
            // and the next assert reports it instead of timing out; Fails for other requests are
            // passed over.
            var redirect = player.WaitFor(m => Msg(m) == "BattleRedirect" || Msg(m) == "Fail" && m["op"]?.ToString() == msg);
            Assert.Equal("BattleRedirect", Msg(redirect));
            // The redirect must point back to this server's own port, because JoinBattle is then
            // sent on the same connection.
            Assert.Equal(server.Port, (int)redirect["port"]);
            player.Send("JoinBattle");
            var info = player.WaitFor("GameInfo");
            Assert.Equal(gameType, info["gameType"].ToString());
            Assert.Equal("Init", info["phase"].ToString());
            return info;
        }

        /// <summary>
        /// Waits up to 30 seconds for a NewEffects message that holds an effect of that name
        /// accepted by match (any such effect when match is null), then returns that effect rather
        /// than the whole message.
        /// </summary>
        private static JsonObject WaitForEffect(GameClient player, string name, Func<JsonObject, bool> match = null) =>
            Effect(player.WaitFor(m => Effect(m, name) is JsonObject e && (match == null || match(e)), 30000), name);

        /// <summary>
        /// One turn as a plain player: ends the pre-main phase, sacrifices the first card for growth
        /// and plays each other card that CardInfo says is affordable on its first tile, then ends the turn.
        /// </summary>
        internal static void PlayTurn(GameClient player)
        {
            // The first EndPhase leaves the pre-main phase and the last one ends the turn, so
            // cards are played between them.
            player.Send("EndPhase");
            player.Send("HandView");
            var hand = player.WaitFor("HandView")["cards"].AsArray().Select(c => (long)c["id"]).ToList();
            // Only the first card is sacrificed because the server allows one sacrifice a turn, as
            // the illegal-action test shows.
            if (hand.Count > 0) player.Send("SacrificeCard", new { card = hand[0], resource = "GROWTH" });
            foreach (long card in hand.Skip(1))
            {
                player.Send("PlayCardInfo", new { card });
                // A card the server will not describe gives a Fail for PlayCardInfo, which also
                // ends the wait, so that card is skipped rather than stalling the turn.
                var info = player.WaitFor(m => Msg(m) == "CardInfo" || Msg(m) == "Fail" && m["op"]?.ToString() == "PlayCardInfo");
                // A missing data, selectableTiles or tileSets field leaves tiles null, and the
                // check below then skips the card.
                var tiles = info["data"]?["selectableTiles"]?["tileSets"]?.AsArray().FirstOrDefault()?.AsArray();
                if (Msg(info) == "CardInfo" && (bool)info["hasEnoughResources"] && tiles?.Count > 0)
                    player.Send("PlayCard", new { card, data = new { positions = new[] { tiles[0]["color"].ToString().Substring(0, 1).ToUpperInvariant() + "," + tiles[0]["position"] } } });
            }
            player.Send("EndPhase");
        }

        [Fact]
        public void AQuickMatchAgainstTheAiIsPlayedToGameOverAndTheRewardReachesTheProfile()
        {
            using var player = server.Connect();
            player.SignIn(ServerProcess.Admin, ServerProcess.AdminPassword);
            int goldBefore = (int)player.WaitFor("ProfileDataInfo")["profileData"]["gold"];
            var achievementGold = player.WaitFor("AchievementTypes")["achievementTypes"].AsArray().ToDictionary(a => (int)a["id"], a => (int)a["goldReward"]);
            player.Send("DeckList");
            string deck = player.WaitFor("DeckList")["decks"].AsArray().First(d => (bool)d["valid"])["name"].ToString();

            // The admin's /win (a dev-mode command) breaks the robot's idols; the game ends with the admin's turn.
            string me = StartBattle(player, "PlaySinglePlayerQuickMatch", new { deck, robotName = "RobotEasy" }, "SP_QUICKMATCH")["color"].ToString();
            // Ends the Init phase; the loop then reacts to every message until the EndGame effect
            // arrives.
            player.Send("EndPhase");
            JsonObject endGame = null;
            int unlocked = 0;
            var clock = Stopwatch.StartNew();
            while (endGame == null)
            {
                // Bounds the whole game at three minutes on top of each 30-second wait.
                Assert.True(clock.Elapsed < TimeSpan.FromMinutes(3), "the game did not end");
                var m = player.WaitFor(_ => true, 30000);
                Assert.NotNull(m);
                // Achievement gold also lands in the profile, so it is added up from the reward
                // table read at sign-in and counted in the final check.
                if (Msg(m) == "AchievementUnlocked") unlocked += achievementGold[(int)m["typeId"]];
                if (Msg(m) != "NewEffects") continue;
                endGame = Effect(m, "EndGame");
                // Only a TurnBegin of the player's own color leads on; the robot's turns and all
                // other effects are passed over.
                if (endGame != null || Effect(m, "TurnBegin")?["color"]?.ToString() != me) continue;
                player.Send("GameChatMessage", new { text = "/win" });
                PlayTurn(player);
            }
            Assert.Equal(me, endGame["winner"].ToString());
            // The reward object is keyed by the winner's color, such as "whiteGoldReward", and its
            // four parts are summed.
            int reward = new[] { "matchReward", "tierMatchReward", "matchCompletionReward", "idolsDestroyedReward" }.Sum(k => (int)endGame[me + "GoldReward"][k]);
            Assert.True(unlocked > 0);

            Assert.Equal("Ok", Msg(player.Request("MatchEnjoyment", new { rating = 4 })));
            // A rating of 4 is taken and a rating of 6 refused.
            Assert.Equal("Fail", Msg(player.Request("MatchEnjoyment", new { rating = 6 })));
            player.Send("LeaveGame");
            Assert.Equal("Ok", Msg(player.Request("JoinLobby")));
            // A second sign-in reads the profile gold afresh, which must equal the gold before
            // plus the match reward plus the achievement gold.
            using var again = server.Connect();
            again.SignIn(ServerProcess.Admin, ServerProcess.AdminPassword);
            Assert.Equal(goldBefore + reward + unlocked, (int)again.WaitFor("ProfileDataInfo")["profileData"]["gold"]);
        }

        [Fact]
        public void AnIllegalActionFailsAndTheGameGoesOnUntilASurrenderEndsIt()
        {
            using var player = server.SignInNew("rulebook");
            string me = StartBattle(player, "PlaySinglePlayerQuickMatch", new { deck = "Growth Starter", robotName = "RobotEasy" }, "SP_QUICKMATCH")["color"].ToString();
            // A sacrifice during Init is refused with a reason that mentions init.
            Assert.Contains("init", player.Request("SacrificeCard", new { card = 1, resource = "GROWTH" })["info"].ToString());
            player.Send("EndPhase");
            Assert.Equal("Init", player.WaitFor("GameState")["phase"].ToString());
            WaitForEffect(player, "TurnBegin", e => e["color"].ToString() == me);
            player.Send("EndPhase");
            player.Send("HandView");
            var hand = player.WaitFor("HandView")["cards"].AsArray();
            // Card id 1 is asked for to be played but is not in the hand, so the server refuses
            // it.
            Assert.Contains("Card not in hand", player.Request("PlayCard", new { card = 1 })["info"].ToString());
            player.Send("SacrificeCard", new { card = (long)hand[0]["id"], resource = "GROWTH" });
            // A second sacrifice in the same turn is refused even for another resource.
            Assert.Contains("Can not sacrifice more", player.Request("SacrificeCard", new { card = (long)hand[1]["id"], resource = "CARDS" })["info"].ToString());
            player.Send("GraveyardView");
            Assert.Contains((long)hand[0]["id"], player.WaitFor("GraveyardView")["cards"].AsArray().Select(c => (long)c["id"]));

            // Converting the growth to wild leaves 0 growth, and converting back gives 1, so the
            // one sacrifice yielded one growth.
            player.Send("ConvertToWild", new { resource = "GROWTH" });
            player.Send("GameState");
            var state = player.WaitFor("GameState");
            Assert.Equal("Main", state["phase"].ToString());
            Assert.True((bool)state["hasSacrificed"]);
            Assert.Equal(0, (int)state[me + "GameState"]["assets"]["availableResources"]["GROWTH"]);
            player.Send("ConvertFromWild");
            player.Send("GameState");
            Assert.Equal(1, (int)player.WaitFor("GameState")[me + "GameState"]["assets"]["availableResources"]["GROWTH"]);

            player.Send("Surrender");
            Assert.Equal(me, WaitForEffect(player, "SurrenderEffect")["color"].ToString());
            Assert.NotEqual(me, WaitForEffect(player, "EndGame")["winner"].ToString());
            // After EndGame the game takes no more actions.
            Assert.Equal("Fail", Msg(player.Request("EndPhase")));
        }

        [Fact]
        public void ATimeoutEndsTheTurn()
        {
            // The seed's two-player custom game 2 gives three seconds a turn; single-player games have no timers.
            using var white = server.SignInNew("clock");
            using var black = server.SignInNew("clock");
            // Each profileId comes from the ProfileInfo the other client got at sign-in.
            Assert.Equal("Ok", Msg(white.Request("GameChallengeRequest", new { profileId = (int)black.WaitFor("ProfileInfo")["profile"]["id"], deck = "Growth Starter", customGameId = 2 })));
            black.Send("GameChallengeAccept", new { profileId = (int)white.WaitFor("ProfileInfo")["profile"]["id"], deck = "Growth Starter" });
            GameClient first = null;
            // Both players join and end their Init phase; the one colored white takes the first
            // turn.
            foreach (var p in new[] { white, black })
            {
                p.WaitFor("BattleRedirect");
                p.Send("JoinBattle");
                var info = p.WaitFor("GameInfo");
                Assert.Equal(3, (int)info["roundTimerSeconds"]);
                if (info["color"].ToString() == "white") first = p;
                p.Send("EndPhase");
            }
            WaitForEffect(first, "TurnBegin");
            first.Send("EndPhase");
            // Only the first phase is ended and the turn is left to run out, so black's TurnBegin
            // for turn 2 must come more than two seconds later under the three-second timer.
            var clock = Stopwatch.StartNew();
            var next = WaitForEffect(first, "TurnBegin");
            Assert.Equal("black", next["color"].ToString());
            Assert.Equal(2, (int)next["turn"]);
            Assert.True(clock.ElapsedMilliseconds > 2000);
        }

        [Theory]
        [InlineData("PlaySinglePlayerTutorial", "SP_TUTORIAL")]
        [InlineData("PlaySinglePlayerTowerMatch", "SP_TOWERMATCH")]
        [InlineData("PlaySinglePlayerLabMatch", "SP_LABMATCH")]
        [InlineData("PlaySinglePlayerCustomQuickmatch", "SP_QUICKMATCH")]
        public void EachSinglePlayerModeStartsABattleThatASurrenderEnds(string msg, string gameType)
        {
            using var player = server.SignInNew("mode");
            // Tutorial level 1, trial level 2, the seed's lab entry and its custom game 1.
            StartBattle(player, msg, new { deck = "Growth Starter", levelId = msg.Contains("Tutorial") ? 1 : 2, customGameId = 1 }, gameType);
            player.Send("Surrender");
            Assert.NotNull(WaitForEffect(player, "EndGame"));
        }
    }
}
