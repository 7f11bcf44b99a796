/*
 * Drives the deck builder scene against a scripted loopback server: the greeting sends four card
 * types, one mapped string and one achievement type, and Server answers the library, deck list,
 * deck cards and save requests. Open connects, loads the scene and waits until all five scrolls
 * are shown; the tests then narrow the collection with filters and save a deck, or load a deck and
 * read its statistics grid.
 */
extern alias client;
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using App = client::App;
using CardType = client::CardType;
using DeckBuilder = client::DeckBuilder;
using ResourceType = client::ResourceType;
using SceneLoader = client::SceneLoader;

namespace CallersBane.Tests.Client.DeckFilters
{
    /// <summary>The deck builder with its filters, against a lobby server on loopback that holds the player's scrolls and decks.</summary>
    [Collection("Engine")]
    public class DeckBuilderTests : IDisposable
    {
        /// <summary>
        /// Rarity 2 marks Bolt, Tower and Thorn Bolt; their costs are growth 2 for Pebble, energy 3
        /// for Bolt, order 4 for Tower and growth 5 for Thorn Bolt.
        /// </summary>
        private const string Greeting = "{\"msg\":\"ServerInfo\",\"version\":\"3.0.0\",\"roles\":\"LOBBY,GAME\"}\n\n"
            + "{\"msg\":\"CardTypes\",\"cardTypes\":["
            + "{\"id\":1,\"name\":\"Pebble\",\"kind\":\"creature\",\"rarity\":0,\"costGrowth\":2,\"ap\":1,\"hp\":3,\"ac\":2,\"subTypesStr\":\"Rockling\"},"
            + "{\"id\":2,\"name\":\"Bolt\",\"kind\":\"spell\",\"rarity\":2,\"costEnergy\":3,\"description\":\"Deal 3 damage.\"},"
            + "{\"id\":3,\"name\":\"Tower\",\"kind\":\"structure\",\"rarity\":2,\"costOrder\":4,\"hp\":5},"
            + "{\"id\":4,\"name\":\"Thorn Bolt\",\"kind\":\"creature\",\"rarity\":2,\"costGrowth\":5,\"ap\":4,\"hp\":2}]}\n\n"
            + "{\"msg\":\"MappedStrings\",\"strings\":[{\"key\":\"rockling\",\"value\":\"Made of stone.\"}]}\n\n"
            + "{\"msg\":\"AchievementTypes\",\"achievementTypes\":[{\"id\":5,\"description\":\"Save a deck.\",\"group\":1}]}\n\n";

        private static string Card(int id, int type) => "{\"id\":" + id + ",\"typeId\":" + type + ",\"level\":0}";

        /// <summary>
        /// The library holds five scrolls, two of them Pebbles (11 and 12); the deck "Mine" holds
        /// 11 to 14, leaving out Thorn Bolt (15); a save draws the achievement before its Ok; other
        /// requests get null.
        /// </summary>
        private static string Server(string request)
        {
            if (request.Contains("\"msg\":\"LibraryView\""))
                return "{\"msg\":\"LibraryView\",\"cards\":[" + Card(11, 1) + "," + Card(12, 1) + "," + Card(13, 2) + "," + Card(14, 3) + "," + Card(15, 4) + "]}\n\n";
            if (request.Contains("\"msg\":\"DeckList\""))
                return "{\"msg\":\"DeckList\",\"decks\":[{\"name\":\"Mine\",\"valid\":true}]}\n\n";
            if (request.Contains("\"msg\":\"DeckCards\""))
                return "{\"msg\":\"DeckCards\",\"deck\":\"Mine\",\"cards\":[" + Card(11, 1) + "," + Card(12, 1) + "," + Card(13, 2) + "," + Card(14, 3) + "]}\n\n";
            return request.Contains("\"msg\":\"DeckSave\"") ? "{\"msg\":\"AchievementUnlocked\",\"typeId\":5}\n\n{\"msg\":\"Ok\",\"op\":\"DeckSave\"}\n\n" : null;
        }

        public DeckBuilderTests() => EngineLoop.Reset();

        public void Dispose() => EngineLoop.Reset();

        private static bool Run(Func<bool> done) => Frames.Until(done, 500, 5);

        /// <summary>The deck builder scene opened on a connected client, once the player's scrolls have arrived.</summary>
        private static DeckBuilder Open(LoopbackServer server)
        {
            App.Init();
            Assert.True(App.Communicator.connect("127.0.0.1", server.Port));
            SceneLoader.loadScene("_DeckBuilderView");
            var builder = UnityEngine.Object.FindObjectsByType<DeckBuilder>(FindObjectsSortMode.None).Single();
            Assert.True(Run(() => builder.ShownCollection().Count == 5));
            return builder;
        }

        /// <summary>
        /// Names are made distinct, so the two Pebbles count once.
        /// </summary>
        private static string[] Shown(DeckBuilder builder) => builder.ShownCollection().Select(c => c.getName()).Distinct().ToArray();

        [Fact]
        public void TheFiltersAndTheNameNarrowTheScrollsShownAndAChosenDeckIsSaved()
        {
            using var server = new LoopbackServer(Greeting, Server);
            var builder = Open(server);
            var query = builder.Search.Query;

            // Rarity 2 shows as "r:rare" in the search line and keeps the three rare types.
            query.Rarity.Toggle(2);
            Assert.Equal("r:rare", builder.Search.SearchString);
            Assert.Equal(new[] { "Bolt", "Thorn Bolt", "Tower" }, Shown(builder));
            // After two clicks on 4, the cost 3 Bolt is gone while the costs 4 and 5 remain.
            query.Cost.Click(4);
            query.Cost.Click(4);
            Assert.Equal(new[] { "Thorn Bolt", "Tower" }, Shown(builder));
            // Kind 0 keeps only the creature among them.
            query.Kind.Toggle(0);
            Assert.Equal(new[] { "Thorn Bolt" }, Shown(builder));
            // An attack of 5 drops Thorn Bolt, whose attack is 4, so nothing is left.
            query.Attack.Click(5);
            Assert.Empty(Shown(builder));

            // The plaques' "Clear all" drops the filters, not the name typed in the search line.
            EngineLoop.EnterText("bolt");
            EngineLoop.Click("Clear all");
            EngineLoop.Frame();
            Assert.False(query.HasFilters);
            Assert.Equal(new[] { "Bolt", "Thorn Bolt" }, Shown(builder));
            // Only Bolt's description holds "damage".
            query.Description.Text = "damage";
            Assert.Equal(new[] { "Bolt" }, Shown(builder));

            // A sub type the server explains gets its help box in the tooltip.
            Assert.EndsWith("Rockling: Made of stone.", DeckBuilder.Describe(client::CardTypeManager.getInstance().get(1)));

            // The collection button reads name, two spaces and total cost; clicking it puts Bolt
            // (scroll 13) in the deck, the one card sent in the save.
            EngineLoop.Click("Bolt  (3)");
            EngineLoop.Click("Save Deck");
            EngineLoop.Frame();
            // The popup's name line, in the middle of the screen.
            EngineLoop.EnterTextAt(Screen.width / 2f, Screen.height * 0.35f + Screen.height * 0.3f * 0.55f + 12f, "Sparks");
            EngineLoop.Click("Save");
            Assert.True(Run(() => builder.LoadedDeckName == "Sparks"));
            Assert.Contains("{\"msg\":\"DeckSave\",\"name\":\"Sparks\",\"cards\":[\"13\"]}", server.Requests);
            // The achievement the save unlocked is looked up among the types sent at sign in.
            Assert.Equal("Save a deck.", App.Popups.Text);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TheStatisticsGridCountsALoadedDeckByKindAndResource()
        {
            using var server = new LoopbackServer(Greeting, Server);
            var builder = Open(server);

            EngineLoop.Click("Load Deck");
            EngineLoop.Click("Mine");
            Assert.True(Run(() => builder.LoadedDeckName == "Mine"));
            EngineLoop.Click("Statistics");
            EngineLoop.Frame();

            var grid = builder.Statistics;
            // The rows come in this order, with every kind present even when its count is zero.
            Assert.Equal(new[] { CardType.Kind.CREATURE, CardType.Kind.STRUCTURE, CardType.Kind.SPELL, CardType.Kind.ENCHANTMENT }, grid.Keys);
            // Deck "Mine" holds two Pebbles (growth creatures), a Tower (order structure) and a
            // Bolt (energy spell): four in all.
            Assert.Equal(2, grid[CardType.Kind.CREATURE][ResourceType.GROWTH]);
            Assert.Equal(1, grid[CardType.Kind.STRUCTURE][ResourceType.ORDER]);
            Assert.Equal(1, grid[CardType.Kind.SPELL][ResourceType.ENERGY]);
            Assert.Equal(4, grid.Values.Sum(row => row.Values.Sum()));
            Assert.Equal(0, grid[CardType.Kind.ENCHANTMENT][ResourceType.DECAY]);
            // Once the deck is loaded, the collection shows only the scroll not in it, Thorn Bolt.
            Assert.Equal(new[] { "Thorn Bolt" }, Shown(builder));
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
