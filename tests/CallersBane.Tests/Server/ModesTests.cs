/*
 * Drives the shared test server over its TCP protocol through adventure mode, limited drafting and
 * matches, and a tower level. Each test signs in fresh users, so the tests share the server but no
 * game state; the tower test starts a server of its own. Ask, Request and Msg come from
 * ProfileFriendsTests. Draft and LimitedMatch are steps reused by several limited tests, and their
 * order of messages has to match the order in which the server sends them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;
using static CallersBane.Tests.Server.ProfileFriendsTests;

namespace CallersBane.Tests.Server
{
    /// <summary>The server: adventure mode, limited mode, the tower and the daily trial, over its TCP protocol.</summary>
    [Collection("Server")]
    public class ModesTests
    {
        /// <summary>
        /// The collection's shared server process, given to this class by xUnit.
        /// </summary>
        private readonly ServerProcess server;

        public ModesTests(ServerProcess server) => this.server = server;

        /// <summary>
        /// Turns a JSON position into a tuple so positions can be compared directly.
        /// </summary>
        private static (int x, int y) Pos(JsonNode p) => ((int)p["x"], (int)p["y"]);

        private static JsonObject Move(GameClient c, int x, int y)
        {
            c.Send("AdventureMove", new { targetX = x, targetY = y });
            // && binds tighter than ||, so this waits for a move response or for a Fail about
            // AdventureMove, and skips Fail messages about other requests.
            return c.WaitFor(m => Msg(m) == "AdventureMoveResponse" || Msg(m) == "Fail" && m["op"]?.ToString() == "AdventureMove");
        }

        [Fact]
        public void AnAdventureIsStartedWalkedMetAndDeleted()
        {
            using var me = server.SignInNew("walker");
            // The map's w and h are used below to check the tile count.
            var map = Ask(me, "AdventureMapList")["maps"].AsArray().Single(m => m["name"].ToString() == "Meadow");
            // With no adventure started, the current map name is empty.
            Assert.Equal("", Ask(me, "AdventureCurrent")["mapName"].ToString());
            Assert.Equal("Fail", Msg(me.Request("AdventureStart", new { mapName = "Nowhere" })));
            Assert.Equal("Ok", Msg(me.Request("AdventureStart", new { mapName = "Meadow" })));
            Assert.Equal("Meadow", Ask(me, "AdventureCurrent")["mapName"].ToString());
            var mapData = Ask(me, "AdventureMapData");
            // The map data holds one tile for each cell, w times h.
            Assert.Equal((int)map["w"] * (int)map["h"], mapData["tiles"].AsArray().Count);

            var data = Ask(me, "AdventureData");
            Assert.Equal((0, 0), Pos(data["position"]));
            Assert.Contains((1, 0), data["walkable"].AsArray().Select(Pos));
            // Every discovered tile lies within x 0 to 3 and y 0 to 2.
            Assert.All(data["discovered"].AsArray().Select(Pos), p => Assert.True(p.x >= 0 && p.x < 4 && p.y >= 0 && p.y < 3));
            // A far target is refused, while the neighbour (1,0), listed as walkable, is accepted
            // next.
            Assert.Equal("Fail", Msg(Move(me, 3, 2)));

            var moved = Move(me, 1, 0);
            Assert.Equal((1, 0), Pos(moved["position"]));
            Assert.Null(moved["encounter"]);
            var lair = Move(me, 1, 1);
            // The encounter is reported at the tile just entered, and the stored position moves
            // there as well.
            Assert.Equal((1, 1), Pos(lair["encounter"]));
            Assert.Equal((1, 1), Pos(Ask(me, "AdventureData")["position"]));

            Assert.Equal("Ok", Msg(me.Request("AdventureDelete")));
            Assert.Equal("", Ask(me, "AdventureCurrent")["mapName"].ToString());
        }

        [Fact]
        public void AMoveOffTheMapIsRefused()
        {
            using var me = server.SignInNew("edge");
            Assert.Equal("Ok", Msg(me.Request("AdventureStart", new { mapName = "Meadow" })));
            // The refused move leaves the player at the start.
            Assert.Equal("Fail", Msg(Move(me, 0, -1)));
            Assert.Equal((0, 0), Pos(Ask(me, "AdventureData")["position"]));
        }

        /// <summary>Enters a limited run and picks the first offered scroll until the collection is full: its card ids.</summary>
        private static List<long> Draft(GameClient c)
        {
            Assert.Equal("EnterLimited", Msg(Ask(c, "EnterLimited")));
            // Each offer lists 12 card types.
            var offer = c.WaitFor("NextCardsLimited")["cardTypes"].AsArray().Select(t => (short)t).ToList();
            Assert.Equal(12, offer.Count);
            // Takes the first type from 1 to 40 that is not among the first four offered and
            // checks that picking it is refused.
            Assert.Equal("Fail", Msg(c.Request("SelectCardLimited", new { cardTypeId = Enumerable.Range(1, 40).Select(t => (short)t).First(t => !offer.Take(4).Contains(t)) })));
            // 35 picks in all; a new offer is awaited after each pick except the last.
            for (int picked = 0; picked < 35; picked++)
            {
                Assert.Equal("Ok", Msg(c.Request("SelectCardLimited", new { cardTypeId = offer[0] })));
                if (picked < 34) offer = c.WaitFor("NextCardsLimited")["cardTypes"].AsArray().Select(t => (short)t).ToList();
            }
            // The ids of the drafted cards, not their type ids.
            return Ask(c, "GetCollectionLimited")["cards"].AsArray().Select(x => (long)x["id"]).ToList();
        }

        [Fact]
        public void ALimitedRunIsDraftedAndItsDeckSavedOnce()
        {
            using var me = server.SignInNew("drafter");
            // Before a run is entered there is no limited collection to show.
            Assert.Equal("Fail", Msg(Ask(me, "GetCollectionLimited")));
            var pool = Draft(me);
            Assert.Equal(35, pool.Count);
            // A card from the player's own library, which is not part of the draft pool.
            long own = (long)Ask(me, "LibraryView")["cards"][0]["id"];

            // 29 cards are refused with a message naming 30; then a repeated id and a card from
            // outside the pool are refused.
            Assert.Contains("30", me.Request("DeckSaveLimited", new { name = "run", cards = pool.Take(29) })["info"].ToString());
            Assert.Contains("duplicates", me.Request("DeckSaveLimited", new { name = "run", cards = pool.Take(29).Append(pool[0]) })["info"].ToString());
            Assert.Contains("collection", me.Request("DeckSaveLimited", new { name = "run", cards = pool.Take(29).Append(own) })["info"].ToString());
            Assert.Equal("Ok", Msg(me.Request("DeckSaveLimited", new { name = "run", metadata = "{}", cards = pool.Take(30) })));

            var deck = Ask(me, "DeckListLimited")["decks"].AsArray().Single();
            // A new deck starts with 6 games left and no wins.
            Assert.Equal(("run", 6, 0), (deck["name"].ToString(), (int)deck["gamesLeft"], (int)deck["wins"]));
            Assert.True((long)deck["timestamp"] > 0);
            me.Send("DeckCardsLimited", new { deck = "run" });
            Assert.Equal(pool.Take(30).OrderBy(i => i), me.WaitFor("DeckCards")["cards"].AsArray().Select(x => (long)x["id"]).OrderBy(i => i));
            // A later save of the deck changes its metadata only; an unknown deck name is refused.
            Assert.Equal("Ok", Msg(me.Request("DeckSaveLimited", new { name = "run", metadata = "{\"x\":1}" })));
            me.Send("DeckCardsLimited", new { deck = "run" });
            Assert.Equal("{\"x\":1}", me.WaitFor("DeckCards")["metadata"].ToString());
            Assert.Equal("Fail", Msg(me.Request("DeckSaveLimited", new { name = "other", metadata = "{}" })));
            // While the run's deck exists, entering limited again is refused.
            Assert.Equal("Fail", Msg(Ask(me, "EnterLimited")));
        }

        /// <summary>A limited match of the two saved decks, surrendered by the first player: each one's RewardProgressLimited.</summary>
        private static JsonObject[] LimitedMatch(GameClient loser, GameClient winner)
        {
            var players = new[] { loser, winner };
            // Both queue with their saved deck before either accepts, so the server can pair them.
            foreach (var p in players) Assert.Equal("Ok", Msg(p.Request("PlayMultiPlayerLimited", new { deck = "run" })));
            foreach (var p in players) { p.WaitFor("GameMatch"); p.Send("GameMatchAccept"); }
            foreach (var p in players) { p.WaitFor("BattleRedirect"); p.Send("JoinBattle"); p.WaitFor("GameInfo"); }
            loser.Send("Surrender");
            // Returned in the order loser, winner.
            var progress = players.Select(p => p.WaitFor("RewardProgressLimited")).ToArray();
            // Each leaves the game and returns to the lobby so it can queue again.
            foreach (var p in players) { p.Send("LeaveGame"); Assert.Equal("Ok", Msg(p.Request("JoinLobby"))); }
            return progress;
        }

        [Fact]
        public void ALimitedRunEndsAfterTwoLossesAndItsRewardIsPaidOnce()
        {
            // Four fresh players each draft and save a 30-card run.
            var players = Enumerable.Range(0, 4).Select(_ => server.SignInNew("limited")).ToArray();
            foreach (var p in players)
                Assert.Equal("Ok", Msg(p.Request("DeckSaveLimited", new { name = "run", metadata = "{}", cards = Draft(p).Take(30) })));
            // Index 1 is the winner's progress, showing its first win.
            Assert.Equal(1, (int)LimitedMatch(players[0], players[1])[1]["wins"]);
            LimitedMatch(players[2], players[3]);
            // Gold and library size before the second loss, to measure the reward.
            int gold = (int)Ask(players[0], "ProfileDataInfo")["profileData"]["gold"], library = Ask(players[0], "LibraryView")["cards"].AsArray().Count;
            // The two runs with one loss are level, so they meet at once.
            Assert.Equal(2, (int)LimitedMatch(players[0], players[2])[0]["losses"]);

            // The lobby after the last game tells the reward and pays it, once; the run is over and a new one may begin.
            var reward = players[0].WaitFor("RewardLimited");
            // No wins pays 150 gold and two common scrolls.
            Assert.Equal((0, 150, 2), ((int)reward["wins"], (int)reward["reward"]["gold"], (int)reward["reward"]["common"]));
            Assert.Equal(library + 2, Ask(players[0], "LibraryView")["cards"].AsArray().Count);
            Assert.Empty(Ask(players[0], "DeckListLimited")["decks"].AsArray());
            // A second connection as the same player shows that the gold was stored and that no
            // second reward is sent within 500 ms.
            using var again = server.Connect();
            again.SignIn(players[0].Name, "password1");
            Assert.Equal(gold + 150, (int)again.WaitFor("ProfileDataInfo")["profileData"]["gold"]);
            Assert.Null(again.WaitFor("RewardLimited", 500));
            // With the run over, entering limited succeeds again.
            Assert.Equal("EnterLimited", Msg(Ask(again, "EnterLimited")));
            // Created outside a using block, so they are disposed here.
            foreach (var p in players) p.Dispose();
        }

        [Fact]
        public void TowerLevelsListTheDailyTrialAndAWonMatchCompletesItsLevel()
        {
            // The admin's first win is this one: a server of its own, as the quick match test's admin wins too.
            using var own = ServerProcess.Start(null);
            // Signs in as the admin, whose /win chat command ends the game below.
            using var me = own.Connect();
            me.SignIn(ServerProcess.Admin, ServerProcess.AdminPassword);
            Assert.All(Ask(me, "GetTutorialInfo")["levels"].AsArray(), l => Assert.Equal("TUTORIAL", l["type"].ToString()));
            var levels = Ask(me, "GetTowerInfo")["levels"].AsArray();
            // The daily trial job has put a generated trial (tower_daily) into each daily level.
            Assert.Contains(levels, l => l["type"].ToString() == "DAILY" && l["description"].ToString() == "A lone easy robot.");
            // Level 2 starts uncompleted with a reward of two scrolls.
            Assert.False((bool)levels.Single(l => (int)l["id"] == 2)["isCompleted"]);
            Assert.Equal(2, (int)levels.Single(l => (int)l["id"] == 2)["cardRewardCount"]);
            // Counted before the match, to show that the win unlocks at least one more.
            var unlockedBefore = Ask(me, "GetUnlockedAchievements")["unlockedAchievementIds"].AsArray().Count;

            me.Send("PlaySinglePlayerTowerMatch", new { deck = "Growth Starter", levelId = 2 });
            me.WaitFor("BattleRedirect");
            me.Send("JoinBattle");
            var info = me.WaitFor("GameInfo");
            Assert.Equal("SP_TOWERMATCH", info["gameType"].ToString());
            // The player's own colour, compared with each TurnBegin and with the winner.
            string color = info["color"].ToString();
            me.Send("EndPhase");
            var clock = Stopwatch.StartNew();
            JsonObject end = null;
            // The three-minute guard fails the test instead of waiting forever.
            while (end == null)
            {
                Assert.True(clock.Elapsed < TimeSpan.FromMinutes(3), "the game did not end");
                var m = me.WaitFor(x => Msg(x) == "NewEffects", 30000);
                end = BattleTests.Effect(m, "EndGame");
                // Skips effects until the game ends or the player's own turn begins.
                if (end != null || BattleTests.Effect(m, "TurnBegin")?["color"]?.ToString() != color) continue;
                // On its own turn the admin sends /win and then plays the turn.
                me.Send("GameChatMessage", new { text = "/win" });
                BattleTests.PlayTurn(me);
            }
            // The admin's /win won it; both scrolls of the level's reward are given and counted.
            Assert.Equal(color, end["winner"].ToString());
            Assert.Equal((2, 2), (end["cardRewards"].AsArray().Count, (int)end["challengeInfo"]["cardRewardCount"]));
            me.Send("LeaveGame");
            Assert.Equal("Ok", Msg(me.Request("JoinLobby")));
            // Back in the lobby, level 2 is now marked completed.
            Assert.True((bool)Ask(me, "GetTowerInfo")["levels"].AsArray().Single(l => (int)l["id"] == 2)["isCompleted"]);
            Assert.NotNull(me.WaitFor("AchievementUnlocked"));
            Assert.True(Ask(me, "GetUnlockedAchievements")["unlockedAchievementIds"].AsArray().Count > unlockedBefore);
        }
    }
}
