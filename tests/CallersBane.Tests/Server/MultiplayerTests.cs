/*
 * Runs four end-to-end scenarios against one shared server process: queued and ranked matches,
 * challenges with a reconnect, and a private game, each checked through spectating, ratings or
 * replays. Each test signs in fresh accounts, so the shared server's state from other tests does
 * not get in the way. The helpers turn protocol exchanges into steps: Match queues two clients and
 * hands them to JoinBattle, which follows both redirects and reports who got white, and the effect
 * helpers pick one named effect out of NewEffects batches. GameClient.WaitFor keeps unmatched
 * messages pending, so a test can wait for a later message without losing earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using CallersBane.Server.Host;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>The server: queues, matches, challenges, rejoin, spectating and replays over its TCP protocol.</summary>
    [Collection("Server")]
    public class MultiplayerTests
    {
        /// <summary>
        /// Every queue, challenge and accept in these tests names this deck; the ranked test later
        /// overwrites it for one account to make it invalid.
        /// </summary>
        private const string Deck = "Growth Starter";
        /// <summary>
        /// The collection fixture, so every test here talks to the same server process and port.
        /// </summary>
        private readonly ServerProcess server;

        public MultiplayerTests(ServerProcess server) => this.server = server;

        /// <summary>
        /// Null-safe, so a timed-out WaitFor yields null here instead of throwing.
        /// </summary>
        private static string Msg(JsonObject m) => m?["msg"]?.ToString();

        /// <summary>
        /// Each entry of "effects" is an object with a single key naming the effect, so `e[name] as
        /// JsonObject` is null for every other effect. The first match is returned; a message that
        /// is not NewEffects, or has no such effect, gives null.
        /// </summary>
        private static JsonObject Effect(JsonObject m, string name) =>
            Msg(m) == "NewEffects" ? m["effects"]?.AsArray().Select(e => e[name] as JsonObject).FirstOrDefault(e => e != null) : null;

        /// <summary>
        /// The predicate finds the message, and Effect runs again on it to return just the effect
        /// body. After 30 s the inner WaitFor returns null, Effect(null, name) gives null, and the
        /// caller gets null.
        /// </summary>
        private static JsonObject WaitForEffect(GameClient c, string name, Func<JsonObject, bool> match = null) =>
            Effect(c.WaitFor(m => Effect(m, name) is JsonObject e && (match == null || match(e)), 30000), name);

        /// <summary>
        /// TurnBegin effects of the other color do not match, so they stay pending for a later
        /// wait.
        /// </summary>
        private static JsonObject TurnBegin(GameClient c, string color) => WaitForEffect(c, "TurnBegin", e => e["color"].ToString() == color);

        /// <summary>
        /// Takes the ProfileInfo pushed at sign-in out of the pending messages, so it can be read
        /// only once per client unless the server pushes another.
        /// </summary>
        private static int ProfileId(GameClient c) => (int)c.WaitFor("ProfileInfo")["profile"]["id"];

        /// <summary>Both players follow their BattleRedirect, join and say ready: white, black and the game id.</summary>
        private static (GameClient white, GameClient black, long gameId) JoinBattle(GameClient a, GameClient b, string gameType)
        {
            // White starts as a and changes only when a GameInfo says "black". If a is told black,
            // p == a gives b. If b is told black, white stays a.
            var white = a;
            // Both players are in the same game, so the second GameInfo's id simply overwrites the
            // first.
            long gameId = 0;
            foreach (var p in new[] { a, b })
            {
                Assert.NotNull(p.WaitFor("BattleRedirect"));
                p.Send("JoinBattle");
                var info = p.WaitFor("GameInfo");
                Assert.Equal(gameType, info["gameType"].ToString());
                gameId = (long)info["gameId"];
                if (info["color"].ToString() == "black") white = p == a ? b : a;
                // Sent right after GameInfo. This is the "say ready" step of the summary, done per
                // player before the next one joins.
                p.Send("EndPhase");
            }
            // Black is whichever client is not white.
            return (white, white == a ? b : a, gameId);
        }

        /// <summary>Both queue for the game type, are matched and accept.</summary>
        private static (GameClient white, GameClient black, long gameId) Match(GameClient a, GameClient b, string play, string gameType)
        {
            // Both must be queued (each answered Ok) before either waits for GameMatch.
            foreach (var p in new[] { a, b }) Assert.Equal("Ok", Msg(p.Request(play, new { deck = Deck })));
            foreach (var p in new[] { a, b }) Assert.Equal(gameType, p.WaitFor("GameMatch")["gameType"].ToString());
            // Both accept before JoinBattle starts waiting for redirects.
            foreach (var p in new[] { a, b }) p.Send("GameMatchAccept");
            return JoinBattle(a, b, gameType);
        }

        /// <summary>
        /// Checks only that the challenged client sees fromId as the sender; toId is used just to
        /// address the request.
        /// </summary>
        private static void Challenge(GameClient from, GameClient to, int fromId, int toId)
        {
            Assert.Equal("Ok", Msg(from.Request("GameChallengeRequest", new { profileId = toId, deck = Deck })));
            Assert.Equal(fromId, (int)to.WaitFor("GameChallenge")["from"]["id"]);
        }

        /// <summary>Sacrifices the first card of the hand and ends the turn (the main phase must have begun).</summary>
        private static void SacrificeAndEnd(GameClient p)
        {
            // The hand is requested first, and its first card's id is what gets sacrificed.
            p.Send("HandView");
            p.Send("SacrificeCard", new { card = (long)p.WaitFor("HandView")["cards"][0]["id"], resource = "GROWTH" });
            p.Send("EndPhase");
        }

        [Fact]
        public void TwoQueuedPlayersPlayToTheEndWhileAThirdWatchesAndTheReplayIsReadable()
        {
            using var a = server.SignInNew("queue");
            using var b = server.SignInNew("queue");
            using var watcher = server.SignInNew("watcher");
            // white and black come from the colors the server assigned, not from the a/b order.
            var (white, black, gameId) = Match(a, b, "PlayMultiPlayerQuickMatch", "MP_QUICKMATCH");
            // White's first TurnBegin shows the game is running before the watcher looks for it.
            TurnBegin(white, "white");

            // The watcher finds the game in the list (refreshed every few seconds) and is sent to its server.
            for (var clock = Stopwatch.StartNew(); ; Thread.Sleep(500))
            {
                // Polls every 500 ms and gives up after 15 s. The continue skips the break, so the
                // sleep runs between tries.
                Assert.True(clock.ElapsedMilliseconds < 15000, "the game is not listed");
                watcher.Send("SpectateListGames");
                // Each poll sends a new request and takes its reply, so a stale list is never read
                // twice.
                var game = watcher.WaitFor("SpectateListGames")["games"].AsArray().FirstOrDefault(g => (long)g["gameId"] == gameId);
                if (game == null) continue;
                Assert.Equal(black.Name, game["blackPlayer"]["name"].ToString());
                break;
            }
            watcher.Send("SpectateGameRequest", new { gameId });
            var redirect = watcher.WaitFor("SpectateRedirect");
            Assert.Equal((server.Port, gameId), ((int)redirect["port"], (long)redirect["gameId"]));
            watcher.Send("SpectateGame", new { gameId });
            Assert.Equal(gameId, (long)watcher.WaitFor("GameInfo")["gameId"]);
            // White is told it has exactly one spectator once the watcher has joined.
            Assert.Equal(1, (int)white.WaitFor("SpectateUpdateCount")["count"]);
            white.Send("SpectateGetSpectators");
            Assert.Equal(watcher.Name, white.WaitFor("SpectateGetSpectators")["spectators"][0].ToString());

            // White leaves its pre-main phase to the timer, as the client does; black ends it itself.
            for (var clock = Stopwatch.StartNew(); ; Thread.Sleep(1000))
            {
                // Polls GameState once a second, for at most 40 s, until the phase is Main.
                Assert.True(clock.ElapsedMilliseconds < 40000, "the pre-main phase did not end");
                white.Send("GameState");
                if (white.WaitFor("GameState")["phase"].ToString() == "Main") break;
            }
            // Turn 1 is white's. Black's turn 2 needs an EndPhase for its pre-main phase before
            // SacrificeAndEnd. Turn 3 returns to white.
            SacrificeAndEnd(white);
            TurnBegin(black, "black");
            black.Send("EndPhase");
            SacrificeAndEnd(black);
            Assert.Equal(3, (int)TurnBegin(white, "white")["turn"]);
            white.Send("Surrender");
            // Timed from the surrender, so it can be compared with the spectator delay once
            // EndGame reaches the watcher.
            var surrendered = Stopwatch.StartNew();
            Assert.Equal("black", WaitForEffect(black, "EndGame")["winner"].ToString());

            // The watcher sees the same turns and the end, the configured delay later.
            var seen = new List<string>();
            // Reads NewEffects batches until one holds EndGame. TurnBegin is recorded as "color
            // turn", for example {"TurnBegin":{"color":"black","turn":2}} gives "black 2"; other
            // effects are recorded by name alone.
            for (JsonObject end = null; end == null; )
            {
                var m = watcher.WaitFor("NewEffects", 30000);
                Assert.NotNull(m);
                foreach (var (name, value) in (m["effects"]?.AsArray() ?? new JsonArray()).Select(e => e.AsObject().First()))
                    seen.Add(name == "TurnBegin" ? value["color"] + " " + value["turn"] : name);
                end = Effect(m, "EndGame");
            }
            // One second of slack below the default delay: at least DefaultSeconds*1000 - 1000 ms
            // must pass.
            Assert.True(surrendered.ElapsedMilliseconds >= SpectateDelaySetting.DefaultSeconds * 1000 - 1000);
            // Only TurnBegin entries contain a space, so this filter picks out exactly the turn
            // sequence.
            Assert.Equal(new[] { "black 2", "white 3" }, seen.Where(s => s.Contains(' ')));
            // One sacrifice per player, from turns 1 and 2.
            Assert.Equal(2, seen.Count(s => s == "CardSacrificed"));

            // The finished game is listed with its winner, and its log can be read.
            Assert.Equal("Ok", Msg(watcher.Request("SpectateLeaveGame")));
            watcher.Send("ReplayListGames", new { profileName = white.Name });
            // Single also checks that white's new account has exactly this one replay.
            var replay = watcher.WaitFor("ReplayListGames")["replays"].AsArray().Single();
            Assert.Equal(gameId, (long)replay["gameId"]);
            Assert.Equal(ProfileId(black), (int)replay["winnerProfileId"]);
            watcher.Send("GetReplayLog", new { gameId });
            string log = watcher.WaitFor("GetReplayLog")["log"].ToString();
            Assert.Contains("\"msg\":\"GameInfo\"", log);
            Assert.Contains("\"EndGame\"", log);
        }

        [Fact]
        public void ARankedWinRaisesTheRatingAndPlayersFarApartInRatingAreMatchedOnlyAfterWaiting()
        {
            using var a = server.SignInNew("ranked");
            using var b = server.SignInNew("ranked");
            var (white, black, _) = Match(a, b, "PlayMultiPlayerRankedMatch", "MP_RANKED");
            TurnBegin(white, "white");
            white.Send("Surrender");
            // A first win gives 0.099 of the real rating (1516 after the win); a loss leaves an unranked 0.
            var update = black.WaitFor("RatingUpdate");
            Assert.Equal((150, 0), ((int)update["blackRatingChange"], (int)update["whiteRatingChange"]));
            Assert.Equal((9, 10), ((int)update["blackWinsForRank"], (int)update["whiteWinsForRank"]));
            // A gg after the game earns GG (68) for the winner only.
            white.Send("GameChatMessage", new { text = "gg" });
            black.Send("GameChatMessage", new { text = "gg wp" });
            Assert.NotNull(black.WaitFor(m => Msg(m) == "AchievementUnlocked" && (int)m["typeId"] == 68));
            // A null within one second counts as white getting no GG unlock.
            Assert.Null(white.WaitFor(m => Msg(m) == "AchievementUnlocked" && (int)m["typeId"] == 68, 1000));
            // Each player leaves the game and returns to the lobby before queueing again.
            foreach (var p in new[] { white, black }) { p.Send("LeaveGame"); Assert.Equal("Ok", Msg(p.Request("JoinLobby"))); }
            // Skips ProfileDataInfo pushes whose rating is still 0 and reads the first positive
            // one.
            Assert.Equal(150, (int)black.WaitFor(m => Msg(m) == "ProfileDataInfo" && (int)m["profileData"]["rating"] > 0)["profileData"]["rating"]);

            // 150 apart, they match only once the allowed gap (50, and 6 more a second) has grown.
            var clock = Stopwatch.StartNew();
            // With a gap of 150, the allowed gap 50 + 6/s reaches 150 after about 17 s. So there
            // is no match in the first 5 s, one comes within the next 25 s, and more than 14 s
            // must have passed.
            foreach (var p in new[] { white, black }) Assert.Equal("Ok", Msg(p.Request("PlayMultiPlayerRankedMatch", new { deck = Deck })));
            Assert.Null(white.WaitFor("GameMatch", 5000));
            Assert.NotNull(white.WaitFor("GameMatch", 25000));
            Assert.True(clock.ElapsedMilliseconds > 14000);

            // The one who declines leaves; the other goes back to the queue, until it leaves it.
            Assert.Equal("Ok", Msg(black.Request("GameMatchDecline")));
            Assert.Contains("returned to the front", white.WaitFor("GameMatchCancelled")["info"].ToString());
            Assert.NotNull(white.WaitFor(m => Msg(m) == "GameMatchQueueStatus" && (bool)m["inQueue"]));
            // Once the match has been declined, a late accept from the same player fails.
            Assert.Equal("Fail", Msg(black.Request("GameMatchAccept")));
            Assert.Equal("Ok", Msg(white.Request("ExitMultiPlayerQueue")));
            // Matches only a ranked status that says "not in queue", skipping the earlier "in
            // queue" status.
            Assert.NotNull(white.WaitFor(m => Msg(m) == "GameMatchQueueStatus" && m["gameType"].ToString() == "MP_RANKED" && !(bool)m["inQueue"]));

            // A deck made invalid while queued ends the accepted match; its opponent goes back to the queue and meets the next player.
            Assert.Equal("Ok", Msg(black.Request("PlayMultiPlayerQuickMatch", new { deck = Deck })));
            black.Send("LibraryView");
            string scroll = black.WaitFor("LibraryView")["cards"][0]["id"].ToString();
            // Saving the deck with a single scroll makes it invalid after black has already queued
            // with it.
            Assert.Equal("Ok", Msg(black.Request("DeckSave", new { name = Deck, cards = new[] { scroll } })));
            Assert.Equal("Ok", Msg(white.Request("PlayMultiPlayerQuickMatch", new { deck = Deck })));
            // The invalid deck is reported only after both players have accepted.
            foreach (var p in new[] { white, black }) { p.WaitFor("GameMatch"); p.Send("GameMatchAccept"); }
            Assert.Contains("is invalid", black.WaitFor("GameMatchCancelled")["info"].ToString());
            Assert.Contains("opponent deck is invalid", white.WaitFor("GameMatchCancelled")["info"].ToString());
            // White was put back in the queue, so the next new player in the quick queue is
            // matched with it.
            using var next = server.SignInNew("ranked");
            Assert.Equal("Ok", Msg(next.Request("PlayMultiPlayerQuickMatch", new { deck = Deck })));
            Assert.NotNull(white.WaitFor("GameMatch"));
            // White declines and next leaves the queue, so no one is left queued for other tests
            // on the shared server.
            Assert.Equal("Ok", Msg(white.Request("GameMatchDecline")));
            Assert.Equal("Ok", Msg(next.Request("ExitMultiPlayerQueue")));
        }

        [Fact]
        public void ChallengesCanBeDeclinedOrRefusedAndAnAcceptedBattleIsRejoinedAfterAReconnect()
        {
            using var a = server.SignInNew("duel");
            // Not in a using block, because it is disposed by hand below to simulate a dropped
            // connection.
            var b = server.SignInNew("duel");
            int aId = ProfileId(a), bId = ProfileId(b);
            Challenge(a, b, aId, bId);
            Assert.Equal("Ok", Msg(b.Request("GameChallengeDecline", new { profileId = aId })));
            Assert.Equal("DECLINE", a.WaitFor("GameChallengeResponse")["status"].ToString());
            Assert.Equal("Ok", Msg(b.Request("SetAcceptChallenges", new { acceptChallenges = false })));
            // Only the info text is checked; the message kind of the refusal is not asserted.
            Assert.Contains("doesn't accept", a.Request("GameChallengeRequest", new { profileId = bId, deck = Deck })["info"].ToString());
            Assert.Equal("Ok", Msg(b.Request("SetAcceptChallenges", new { acceptChallenges = true })));
            Challenge(a, b, aId, bId);
            Assert.Equal("Ok", Msg(b.Request("GameChallengeAccept", new { profileId = aId, deck = Deck })));
            var (white, _, gameId) = JoinBattle(a, b, "MP_UNRANKED");
            // Waits on a's connection for white's first turn, whichever color a was given.
            TurnBegin(a, "white");

            // b drops; back on a new connection, it is told of its game and rejoins it.
            b.Dispose();
            Assert.NotNull(a.WaitFor("OpponentDisconnected"));
            using var back = server.Connect();
            // Same default password that SignInNew registered the account with.
            back.SignIn(b.Name, "password1");
            Assert.Equal(gameId, (long)back.WaitFor("ActiveGame")["serverGameInfo"]["gameId"]);
            Assert.NotNull(a.WaitFor("OpponentConnected"));
            back.Send("BattleRejoin");
            Assert.Equal(server.Port, (int)back.WaitFor("BattleRedirect")["port"]);
            back.Send("JoinBattle");
            Assert.Equal(gameId, (long)back.WaitFor("GameInfo")["gameId"]);
            (white == a ? a : back).Send("Surrender");
            Assert.NotNull(WaitForEffect(back, "EndGame"));
        }

        [Fact]
        public void AGameOfAPlayerWhoForbidsWatchingCannotBeWatchedAndItsReplayIsPrivate()
        {
            using var a = server.SignInNew("private");
            using var b = server.SignInNew("private");
            using var watcher = server.SignInNew("watcher");
            int aId = ProfileId(a), bId = ProfileId(b);
            Assert.Equal("Ok", Msg(b.Request("SpectateSetPermission", new { permission = "DISALLOW" })));
            b.Send("SpectateGetPermission");
            Assert.Equal("DISALLOW", b.WaitFor("SpectateGetPermission")["permission"].ToString());
            Challenge(a, b, aId, bId);
            Assert.Equal("Ok", Msg(b.Request("GameChallengeAccept", new { profileId = aId, deck = Deck })));
            var (white, _, gameId) = JoinBattle(a, b, "MP_UNRANKED");
            // The server tells the players in chat that the game cannot be watched, because b set
            // DISALLOW.
            Assert.Equal("This game is not spectatable.", a.WaitFor("GameChatMessage")["text"].ToString());
            TurnBegin(white, "white");

            // To the watcher the game does not exist, rather than being refused.
            Assert.Contains("doesn't exist", watcher.Request("SpectateGame", new { gameId })["info"].ToString());
            Assert.Contains("still being played", watcher.Request("GetReplayLog", new { gameId })["info"].ToString());
            white.Send("Surrender");
            Assert.NotNull(WaitForEffect(a, "EndGame"));

            // Only its players see the replay. It is saved with the surrender, which is committed
            // just after EndGame is sent, so its player asks until it is listed.
            JsonArray replays = new JsonArray();
            // Up to 50 tries, 100 ms apart (about 5 s), until the replay has been committed and
            // listed.
            for (int tries = 0; tries < 50 && replays.Count == 0; tries++)
            {
                // The first try runs without waiting.
                if (tries > 0) Thread.Sleep(100);
                a.Send("ReplayListGames", new { profileName = a.Name });
                replays = a.WaitFor("ReplayListGames")["replays"].AsArray();
            }
            Assert.False((bool)replays[0]["isPublic"]);
            watcher.Send("ReplayListGames", new { profileName = a.Name });
            // For anyone else, the private replay is left out of the player's list.
            Assert.Empty(watcher.WaitFor("ReplayListGames")["replays"].AsArray());
            Assert.Equal("Fail", Msg(watcher.Request("GetReplayLog", new { gameId })));
            a.Send("GetReplayLog", new { gameId });
            Assert.Contains("\"EndGame\"", a.WaitFor("GetReplayLog")["log"].ToString());
        }
    }
}
