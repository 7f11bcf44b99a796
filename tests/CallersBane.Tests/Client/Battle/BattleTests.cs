/*
 * Tests the battle screen against a LoopbackServer that answers each client request with scripted
 * JSON: the handler maps a request's text to a reply, or to null for no reply. The helpers build
 * protocol messages by string concatenation, wrapping each effect as {name:{fields}} and ending
 * each message with a blank line. OpenBattle connects the client and loads the battle scene, and
 * Taken drains the server's request queue. Each test steps the engine frame by frame, then checks
 * the battle's units, banners, pools and timers, and the requests the client sent. Times are
 * measured on the engine clock, so FrameTime sets how many frames a second takes.
 */
extern alias client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using client::CallersBane.Client.Expansion.BattlePace;
using client::CallersBane.Client.Expansion.Ground;
using UnityEngine;
using Xunit;
using App = client::App;
using BattleMode = client::BattleMode;
using EMGroundTiles = client::EMGroundTiles;
using SceneLoader = client::SceneLoader;
using TileColor = client::TileColor;
using TilePosition = client::TilePosition;

namespace CallersBane.Tests.Client.Battle
{
    /// <summary>The client's battle screen on the engine stand-in, against a game server on loopback that answers as the protocol says.</summary>
    [Collection("Engine")]
    public class BattleTests : IDisposable
    {
        private const string Greeting = "{\"msg\":\"ServerInfo\",\"version\":\"3.0.0\",\"roles\":\"LOBBY,GAME\"}\n\n";
        /// <summary>
        /// Card type 7, Pebble, is a creature costing 2 growth, and type 8, Gale, is a spell
        /// costing 1 order plus 2 of any kind; tests that put cards in the hand send these types
        /// first.
        /// </summary>
        private const string Types = "{\"msg\":\"CardTypes\",\"cardTypes\":[{\"id\":7,\"name\":\"Pebble\",\"kind\":\"CREATURE\",\"costGrowth\":2,\"hp\":3,\"ap\":1},"
            + "{\"id\":8,\"name\":\"Gale\",\"kind\":\"SPELL\",\"costOrder\":1,\"costGeneric\":2}]}\n\n";

        public BattleTests()
        {
            EngineLoop.Reset();
            EngineLoop.FrameTime = 0.05f;
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            EngineLoop.FrameTime = 1f / 60f;
            BattleMode.BotPlays = false;
            BattleMode.Speed.value = BattleSpeed.Normal;
        }

        /// <summary>
        /// The closing quote makes the match exact: a PlayCardInfo request does not match
        /// "PlayCard".
        /// </summary>
        private static bool Is(string request, string msg) => request.Contains("\"msg\":\"" + msg + "\"");
        /// <summary>
        /// For example, E("TurnBegin", "\"turn\":1") gives {"TurnBegin":{"turn":1}}.
        /// </summary>
        private static string E(string name, string fields) => "{\"" + name + "\":{" + fields + "}}";
        private static string Effects(params string[] effects) => "{\"msg\":\"NewEffects\",\"effects\":[" + string.Join(",", effects) + "]}\n\n";
        private static string At(string color, string position) => "{\"color\":\"" + color + "\",\"position\":\"" + position + "\"}";
        /// <summary>
        /// Every card built here is tradable, level 0 and not a token.
        /// </summary>
        private static string Card(long id, int type) => "{\"id\":" + id + ",\"typeId\":" + type + ",\"tradable\":true,\"isToken\":false,\"level\":0}";
        private static string Turn(string color, int turn, int secondsLeft = 60) => E("TurnBegin", "\"color\":\"" + color + "\",\"turn\":" + turn + ",\"secondsLeft\":" + secondsLeft);
        private static string Hand(params string[] cards) => E("HandUpdate", "\"profileId\":3,\"maxScrollsForCycle\":7,\"cards\":[" + string.Join(",", cards) + "]");
        /// <summary>
        /// Only white's pools are filled, and black gets an empty one. The convertedWild key is
        /// left out when wild is 0, so Resources(1, 2, 1) gives GROWTH 1, ORDER 2 and convertedWild
        /// 1.
        /// </summary>
        private static string Resources(int growth, int order, int wild = 0) => E("ResourcesUpdate", "\"whiteAssets\":{\"availableResources\":{\"DECAY\":0,\"ORDER\":" + order
            + ",\"ENERGY\":0,\"GROWTH\":" + growth + ",\"SPECIAL\":0},\"handSize\":1" + (wild > 0 ? ",\"convertedWild\":" + wild : "") + "},\"blackAssets\":{\"availableResources\":{}}");
        private static string Summon(string color, string position, long id) => E("SummonUnit", "\"target\":" + At(color, position) + ",\"card\":" + Card(id, 7));

        /// <summary>
        /// The client is always white, with one idol at 10 of 10 hp. A timers argument replaces the
        /// whole default, roundTimerSeconds -1.
        /// </summary>
        private static string GameInfo(string gameType, string phase = "Main", string timers = "\"roundTimerSeconds\":-1")
            => "{\"msg\":\"GameInfo\",\"white\":\"Ann\",\"black\":\"RobotHard\",\"gameType\":\"" + gameType + "\",\"gameId\":1,\"color\":\"white\",\"phase\":\""
               + phase + "\"," + timers + ",\"whiteIdols\":[{\"color\":\"white\",\"position\":1,\"hp\":10,\"maxHp\":10}]}\n\n";

        /// <summary>Frames (FrameTime apart on the engine's clock) until done holds.</summary>
        private static bool Run(Func<bool> done, int frames = 3000) => Frames.Until(done, frames, 4);

        /// <summary>
        /// Turns seconds of engine time into frames: with FrameTime 0.05, RunSeconds(0.65f) runs 13
        /// frames.
        /// </summary>
        private static void RunSeconds(float seconds) => EngineLoop.Run((int)Math.Round(seconds / EngineLoop.FrameTime));

        /// <summary>The battle screen connected to the server, as the client opens it after a redirect.</summary>
        private static BattleMode OpenBattle(LoopbackServer server)
        {
            // App.Init comes before the connection, and the scene is loaded only once the
            // connection is up.
            App.Init();
            Assert.True(App.Communicator.connect("127.0.0.1", server.Port));
            SceneLoader.loadScene(BattleMode.Scene);
            // Single fails the test unless exactly one battle screen exists.
            return UnityEngine.Object.FindObjectsByType<BattleMode>(FindObjectsSortMode.None).Single();
        }

        /// <summary>
        /// Takes every queued request, waiting up to 100 ms for each, and keeps those of kind msg.
        /// The other requests are dropped as well, so each call sees only the requests sent since
        /// the previous one.
        /// </summary>
        private static List<string> Taken(LoopbackServer server, string msg)
        {
            var found = new List<string>();
            while (server.Requests.TryTake(out var request, 100)) if (Is(request, msg)) found.Add(request);
            return found;
        }

        /// <summary>Two attacks on rows 0 and 3 of the board, which share no row.</summary>
        [Theory]
        [InlineData(BattleSpeed.Fast, "SP_QUICKMATCH", true)]
        [InlineData(BattleSpeed.Normal, "SP_QUICKMATCH", false)]
        [InlineData(BattleSpeed.Fast, "SP_TUTORIAL", false)]
        public void AttacksOnRowsApartOverlapOnlyAtTheFastPace(BattleSpeed speed, string gameType, bool overlap)
        {
            BattleMode.Speed.value = speed;
            string Attack(string row) => E("UnitAttackTile", "\"source\":" + At("white", row + ",0") + ",\"target\":" + At("black", row + ",0"));
            string Done(string row) => E("UnitAttackDone", "\"source\":" + At("white", row + ",0"));
            // JoinBattle is answered with two summons and then two attacks, each followed by its
            // Done.
            using var server = new LoopbackServer(Greeting, r => Is(r, "JoinBattle")
                ? GameInfo(gameType) + Effects(Summon("white", "0,0", 1), Summon("white", "3,0", 2), Attack("0"), Done("0"), Attack("3"), Done("3"))
                : null);
            var battle = OpenBattle(server);
            var first = new TilePosition(TileColor.white, 0, 0);
            var second = new TilePosition(TileColor.white, 3, 0);
            // Once the second unit is on the board, both summons have been shown.
            Assert.True(Run(() => battle.getUnit(second) != null));

            // Checked every frame: both records any frame in which the two units attack at once.
            // The loop ends when the second unit has attacked and stopped and no effect is being
            // shown.
            bool both = false, secondAttacked = false;
            Assert.True(Run(() =>
            {
                both |= battle.getUnit(first).isAttacking() && battle.getUnit(second).isAttacking();
                secondAttacked |= battle.getUnit(second).isAttacking();
                return secondAttacked && !battle.getUnit(second).isAttacking() && battle.Current == null;
            }));
            // By the cases, attacks overlap only at Fast pace in a quick match; at Normal pace,
            // and in a tutorial even at Fast, they play one after the other.
            Assert.Equal(overlap, both);
        }

        [Fact]
        public void InTheFirstPhaseItIsNobodysTurn()
        {
            // The reply puts the game in its Init phase and follows it with a GameState naming
            // white active at turn 0.
            using var server = new LoopbackServer(Greeting, r => Is(r, "JoinBattle")
                ? GameInfo("SP_QUICKMATCH", "Init") + "{\"msg\":\"GameState\",\"activeColor\":\"white\",\"turn\":0}\n\n" : null);
            var battle = OpenBattle(server);
            // The player tells he is ready; the game state that follows is handled with it.
            Assert.True(Run(() => server.Requests.Any(r => Is(r, "EndPhase"))));
            // One more frame lets the client handle the GameState that came with the reply before
            // the check.
            EngineLoop.Frame();
            Assert.False(battle.allowEndTurn());
        }

        [Fact]
        public void EndTurnFirstRemindsOfTheSacrificeThenEndsTheTurn()
        {
            // The hand holds one Pebble, so there is a scroll the player could sacrifice.
            using var server = new LoopbackServer(Greeting, r => Is(r, "JoinBattle")
                ? Types + GameInfo("SP_QUICKMATCH") + Effects(Turn("white", 1), Hand(Card(101, 7)))
                : null);
            var battle = OpenBattle(server);
            Assert.True(Run(() => battle.allowEndTurn() && battle.Current == null));
            // The turn's pre-main phase is ended as it begins.
            Assert.Single(Taken(server, "EndPhase"));
            RunSeconds(0.5f);

            // With a card in hand, the first press shows the sacrifice reminder instead of ending
            // the turn.
            EngineLoop.Click("End Turn");
            EngineLoop.Frame();
            Assert.StartsWith("Sacrifice a scroll for +1 resource or 2 new scrolls", battle.battleUI.Banner);
            // A second press at once, as from a double click, is taken for the first.
            EngineLoop.Click("End Turn");
            EngineLoop.Frame();
            Assert.Empty(Taken(server, "EndPhase"));

            // After a further second, a press ends the turn: exactly one EndPhase goes out, and
            // End Turn is no longer allowed.
            RunSeconds(1f);
            EngineLoop.Click("End Turn");
            EngineLoop.Frame();
            Assert.Single(Taken(server, "EndPhase"));
            Assert.False(battle.allowEndTurn());
        }

        [Fact]
        public void TheTimeBankDrainsOnceTheTurnsSecondsRunOutAndKeepsWhatIsLeftWhenTheTurnEnds()
        {
            using var server = new LoopbackServer(Greeting, r => Is(r, "JoinBattle")
                ? GameInfo("MP_RANKED", timers: "\"roundTimerSeconds\":50,\"turnSeconds\":30,\"whiteBankSeconds\":20,\"blackBankSeconds\":20") + Effects(Turn("white", 1, 50))
                : null);
            var battle = OpenBattle(server);
            var bank = battle.battleUI.bank;
            Assert.True(Run(() => battle.allowEndTurn()));
            Assert.Single(Taken(server, "EndPhase"));

            // At 29.5 s the 30 turn seconds have not run out, so the bank is untouched. After 11 s
            // more the turn time is spent and about 10 s of white's bank are gone, while black's
            // is left alone.
            RunSeconds(29.5f);
            Assert.False(bank.Draining(TileColor.white, Time.realtimeSinceStartup));
            Assert.Equal(20, bank.BankLeft(TileColor.white, Time.realtimeSinceStartup));
            RunSeconds(11f);
            Assert.True(bank.Draining(TileColor.white, Time.realtimeSinceStartup));
            Assert.Equal(10, bank.BankLeft(TileColor.white, Time.realtimeSinceStartup));
            Assert.Equal(20, bank.BankLeft(TileColor.black, Time.realtimeSinceStartup));

            // With nothing to sacrifice, End Turn ends the turn at once, and the bank stops.
            EngineLoop.Click("End Turn");
            // Five seconds after the turn ends, white's bank still reads 10, so it has stopped
            // draining.
            RunSeconds(5f);
            Assert.Equal(10, bank.BankLeft(TileColor.white, Time.realtimeSinceStartup));
            Assert.Single(Taken(server, "EndPhase"));
        }

        [Fact]
        public void AGenericCostIsPaidFromTheConvertedWildThenTheFullestPool()
        {
            using var server = new LoopbackServer(Greeting, r =>
                Is(r, "JoinBattle") ? Types + GameInfo("SP_QUICKMATCH") + Effects(Turn("white", 1), Hand(Card(102, 8), Card(103, 8)), Resources(1, 2, 1))
                : Is(r, "PlayCardInfo") ? "{\"msg\":\"CardInfo\",\"card\":" + Card(102, 8) + ",\"hasEnoughResources\":true,\"data\":{\"selectableTiles\":{\"tileSets\":[]}}}\n\n"
                : null);
            var battle = OpenBattle(server);
            Assert.True(Run(() => battle.allowEndTurn() && battle.Current == null));

            // Gale costs 1 order and 2 of anything: the wild pays one, and of order (1 left) and growth (1) the earlier pays the other.
            EngineLoop.Click("Gale");
            EngineLoop.Click("Play");
            Assert.True(Run(() => EngineLoop.PendingClicks == 0));
            var pool = battle.battleUI.GetLeftPlayerResources();
            Assert.Equal((0, 1, 0, 0), (pool.ORDER, pool.GROWTH, pool.convertedWild, pool.SPECIAL));
            // The CardInfo reply lists no tile sets, and the card goes out with no target: the
            // request carries only its id.
            Assert.Equal("{\"msg\":\"PlayCard\",\"card\":102}", Taken(server, "PlayCard").Single());
            // The other Gale is marked unusable at once: no order is left for it.
            var other = battle.transform.Find("Card 103").gameObject.GetComponent<client::CardView>();
            // The field is non-public, so it is read by reflection; false is the unusable look.
            Assert.False((bool)typeof(client::CardView).GetField("enabledLook", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(other));
        }

        [Fact]
        public void TheBotPlaysNoCardWhoseTargetSetOffersNoTile()
        {
            BattleMode.BotPlays = true;
            using var server = new LoopbackServer(Greeting, r =>
                Is(r, "JoinBattle") ? Types + GameInfo("SP_QUICKMATCH") + Effects(Turn("white", 1), Hand(Card(102, 8)), Resources(0, 3))
                : Is(r, "PlayCardInfo") ? "{\"msg\":\"CardInfo\",\"card\":" + Card(102, 8) + ",\"hasEnoughResources\":true,\"data\":{\"selectableTiles\":{\"tileSets\":[[]]}}}\n\n"
                : null);
            OpenBattle(server);
            // The bot tries the card, then ends its turn after the pre-main phase.
            Assert.True(Run(() => server.Requests.Count(r => Is(r, "EndPhase")) == 2));
            Assert.Contains(server.Requests, r => Is(r, "PlayCardInfo"));
            // The card was tried through PlayCardInfo but never played.
            Assert.DoesNotContain(server.Requests, r => Is(r, "PlayCard"));
        }

        [Fact]
        public void NothingIsSentOnceTheGameIsOverThoughItsEndIsNotShownYet()
        {
            using var server = new LoopbackServer(Greeting, r => Is(r, "JoinBattle") ? GameInfo("SP_QUICKMATCH") + Effects(Turn("white", 1))
                : Is(r, "Surrender") ? Effects(Turn("black", 2), Turn("white", 3), E("EndGame", "\"winner\":\"black\"")) : null);
            var battle = OpenBattle(server);
            Assert.True(Run(() => battle.allowEndTurn() && battle.Current == null));
            Assert.Single(Taken(server, "EndPhase"));

            // The turn shown after the surrender, before its end, is not the player's to play: its pre-main phase is not ended.
            EngineLoop.Click("Surrender");
            EngineLoop.Click("Leave");
            // Both clicks are queued; waiting until none is pending makes sure Leave was handled
            // before the check.
            Assert.True(Run(() => EngineLoop.PendingClicks == 0));
            Assert.Empty(Taken(server, "EndPhase"));
        }

        [Fact]
        public void GroundTilesWarnThenStrikeRowByRow()
        {
            // The tiles are listed with row 3 first, so striking row 1 first shows the strike goes
            // by row rather than by list order.
            string Ground(bool strike) => E("GroundTiles", "\"kind\":\"rockfall\",\"tiles\":[" + At("white", "3,2") + "," + At("white", "1,0") + "],\"strike\":" + (strike ? "true" : "false"));
            using var server = new LoopbackServer(Greeting, r => Is(r, "JoinBattle") ? GameInfo("SP_QUICKMATCH") + Effects(Ground(false), Ground(true)) : null);
            var battle = OpenBattle(server);
            GroundFlash Flash(int row, int column) => battle.getTile(new TilePosition(TileColor.white, row, column)).getReference().GetComponentInChildren<GroundFlash>();

            // While a GroundTiles effect is shown, both of its tiles carry a flash.
            Assert.True(Run(() => battle.Current is EMGroundTiles));
            Assert.NotNull(Flash(1, 0));
            Assert.NotNull(Flash(3, 2));
            // Row 1 is struck at once and row 3 0.1 s later; each flare takes 0.6 s to go out.
            RunSeconds(0.65f);
            // At 0.65 s, row 1's flare, lit at 0 s, has gone out after its 0.6 s, while row 3's,
            // lit at 0.1 s, lasts until 0.7 s.
            Assert.Null(Flash(1, 0));
            Assert.NotNull(Flash(3, 2));
            // The strike lasts 0.1 s per tile and 0.6 s after.
            Assert.IsType<EMGroundTiles>(battle.Current);
            // Two tiles give a strike of 0.2 s plus 0.6 s, or 0.8 s, so at 0.9 s in all the effect
            // has ended and row 3's flare is out.
            RunSeconds(0.25f);
            Assert.Null(battle.Current);
            Assert.Null(Flash(3, 2));
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
