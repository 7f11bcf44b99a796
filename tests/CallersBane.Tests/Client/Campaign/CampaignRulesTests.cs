extern alias client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CallersBane.Server.Campaign;
using client::CallersBane.Client.Expansion.Campaign;
using UnityEngine;
using Xunit;
using App = client::App;

namespace CallersBane.Tests.Client.Campaign
{
    /// <summary>The rules the campaign's client code holds itself: the map's geometry and walks, one request at a time, the lines read.</summary>
    [Collection("Engine")]
    public class CampaignRulesTests : IDisposable
    {
        public CampaignRulesTests() => EngineLoop.Reset();

        public void Dispose() => EngineLoop.Reset();

        /// <summary>
        /// Walks up from the test's base directory to the first folder holding CallersBane.sln and
        /// joins the path to it, so the content compared is the checked-out one; it throws if no
        /// such folder exists, and it does not check that the joined path exists.
        /// </summary>
        private static string Checkout(string path)
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "CallersBane.sln"))) return Path.Combine(dir.FullName, path);
            throw new DirectoryNotFoundException(path);
        }

        [Fact]
        public void TheClientsMapIsTheServersWorldWithTheSameHexGeometry()
        {
            // The client's text assets are the server's content.
            foreach (string file in new[] { "world.json", "voices.json", "lands/vale.json", "lands/fen.json" })
                Assert.Equal(File.ReadAllText(Checkout("006_platform/data/campaign/" + file)), Resources.Load<TextAsset>("CallersBane/campaign/" + file.Replace(".json", "")).text);
            // The loader adds what it finds wrong to this list, and the test requires the list to
            // stay empty.
            var problems = new List<string>();
            WorldDef world = CampaignContentLoader.FromDirectory(Checkout("006_platform/data/campaign"), problems).World;
            Assert.Empty(problems);
            WorldMap map = RoadScreen.LoadMap();

            // Neighbours are compared as sorted (col, row) pairs so their order doesn't matter; a
            // cell with no server land must give a null land on the client too, and the distance
            // to every node must agree.
            foreach (HexCell cell in map.Cells())
            {
                var server = new WorldCell(cell.Col, cell.Row);
                Assert.Equal(server.Neighbours().Select(c => (c.Col, c.Row)).OrderBy(c => c), HexGeometry.Neighbours(cell).Select(c => (c.Col, c.Row)).OrderBy(c => c));
                Assert.Equal(world.LandAt(server)?.Id, map.LandAt(cell));
                foreach (WorldNode node in world.Nodes)
                    Assert.Equal(server.DistanceTo(node.Cell), HexGeometry.Distance(cell, new HexCell(node.Cell.Col, node.Cell.Row)));
            }
            // For each leg touching the node, its other end is taken, duplicates are dropped, and
            // the sorted set must equal the server's neighbours of that node.
            foreach (WorldNode node in world.Nodes)
            {
                HexCell cell = map.NodeCells[node.Id];
                Assert.Equal((node.Cell.Col, node.Cell.Row), (cell.Col, cell.Row));
                // A click on a node's face finds it.
                Assert.Equal(node.Id, map.NodeAtPoint(HexGeometry.FaceCentre(cell), map.NodeCells.Keys));
                // The legs drawn from a node lead to the server's neighbours.
                Assert.Equal(world.Neighbours(node.Id).OrderBy(n => n), map.Legs.Where(l => l.From == node.Id || l.To == node.Id)
                    .Select(l => l.From == node.Id ? l.To : l.From).Distinct().OrderBy(n => n));
            }
        }

        [Fact]
        public void AWalkGoesAlongTheRoadsThroughPassableNodesOnly()
        {
            WorldMap map = RoadScreen.LoadMap();
            HexCell shrine = map.NodeCells["shrine"];

            // The predicate names the nodes the party may pass; only the shrine is allowed, so the
            // walk from hearth to keep has to cross it.
            RoadWalk walk = RoadWalk.Between(map, "hearth", "keep", node => node == "shrine");
            Assert.Equal(map.NodeCells["hearth"], walk.Cells.First());
            Assert.Equal(map.NodeCells["keep"], walk.Cells.Last());
            Assert.True(walk.Crosses(shrine));
            // Each step must go to a cell the map lists as road-adjacent to the one before.
            for (int i = 1; i < walk.Cells.Count; i++) Assert.Contains(walk.Cells[i], map.Roads[walk.Cells[i - 1]]);
            // The duration is seconds per hex times the steps taken, capped at LongestWalk: a walk
            // of 5 cells has 4 steps, so 4 × SecondsPerHex unless that is longer than the cap.
            Assert.Equal(Math.Min(RoadWalk.LongestWalk, RoadWalk.SecondsPerHex * (walk.Cells.Count - 1)), walk.Duration, 3);

            // A node the party may not pass is a wall; a walk to a neighbour needs none.
            Assert.Null(RoadWalk.Between(map, "hearth", "keep", node => false));
            // With a null predicate a walk to a neighbour still exists, so the two end nodes are
            // not gated; hearth to shrine is 3 cells, two steps.
            Assert.Equal(3, RoadWalk.Between(map, "hearth", "shrine", null).Cells.Count);
            // A walk from a node to itself is null, not an empty walk.
            Assert.Null(RoadWalk.Between(map, "hearth", "hearth", null));

            // Half the duration leaves the walk unfinished; Finish ends it and leaves its point on
            // the keep's face centre.
            walk.Advance(walk.Duration / 2f);
            Assert.False(walk.Done);
            walk.Finish();
            Assert.True(walk.Done);
            Assert.Equal(HexGeometry.FaceCentre(map.NodeCells["keep"]), walk.Point);
        }

        [Fact]
        public void OneRequestIsInFlightAndAFailIsShown()
        {
            const string Greeting = "{\"msg\":\"ServerInfo\",\"version\":\"3.0.0\",\"roles\":\"LOBBY,GAME\"}\n\n";
            // JoinLobby gets a road on the map at hearth, a move gets an Ok for another op, and a
            // Ping gets the Fail for CampaignMove; any other request gets null.
            using var server = new LoopbackServer(Greeting, request =>
                request.Contains("\"msg\":\"JoinLobby\"") ? "{\"msg\":\"CampaignInfo\",\"campaign\":{\"road\":{\"id\":1,\"state\":\"MAP\",\"at\":\"hearth\"}}}\n\n"
                // Another feature's status leaves the move waiting; the move's own answer comes later.
                : request.Contains("\"msg\":\"CampaignMove\"") ? "{\"msg\":\"Ok\",\"op\":\"TournamentSignUp\"}\n\n"
                : request.Contains("\"msg\":\"Ping\"") ? "{\"msg\":\"Fail\",\"op\":\"CampaignMove\",\"info\":\"You can't get there from here.\"}\n\n"
                : null);
            App.Init();
            Assert.True(App.Communicator.connect("127.0.0.1", server.Port));
            CampaignHub hub = App.CallersRoad;
            EngineLoop.Frame();
            var moves = new List<string>();
            // Steps frames with a short sleep so socket traffic can arrive, then drains the
            // requests and keeps only campaign moves and fights.
            void Run(int frames)
            {
                for (int i = 0; i < frames; i++) { EngineLoop.Frame(); Thread.Sleep(5); }
                while (server.Requests.TryTake(out var r)) if (r.Contains("CampaignMove") || r.Contains("CampaignFight")) moves.Add(r);
            }

            // Nothing goes before the server has said it has a campaign.
            hub.Move("s1");
            // The move made just before this is dropped, not queued: no move goes out even once
            // the server reports a campaign.
            App.Communicator.joinLobby(false);
            Run(40);
            Assert.True(hub.Model.ServerHasCampaign);
            Assert.Empty(moves);

            // The shrine move goes out; the move and fight made while it is in flight are dropped,
            // and the Ok for TournamentSignUp does not end it, so the later move is dropped too.
            hub.Move("shrine");
            hub.Move("s1");
            hub.Fight();
            Run(40);
            hub.Move("s1");
            Run(20);
            Assert.Equal(new[] { "{\"msg\":\"CampaignMove\",\"node\":\"shrine\"}" }, moves);

            // The Ping draws the Fail for CampaignMove, which ends the waiting move and puts its
            // info in the popup, so the next move is sent: two moves in all.
            App.Communicator.send(new client::PingMessage());
            Run(40);
            Assert.Equal("You can't get there from here.", App.Popups.Text);
            hub.Move("s1");
            Run(20);
            Assert.Equal("{\"msg\":\"CampaignMove\",\"node\":\"s1\"}", moves.Last());
            Assert.Equal(2, moves.Count);
        }

        [Fact]
        public void ALineReadIsNotSaidAgainForThatRoadOrAccount()
        {
            // A fresh account name per run, so reads kept in prefs by earlier runs do not count.
            string account = "reader-" + Guid.NewGuid().ToString("N");
            VoiceBook book = VoiceBook.Parse(Resources.Load<TextAsset>("CallersBane/campaign/voices").text);
            Assert.Empty(book.Problems);
            // A minimal state: one patron, and a road with the given id and state at a TOWN stop
            // on hearth in the vale.
            CampaignState State(long road, string state) => new CampaignState
            {
                patrons = new[] { new CampaignPatron { id = "ysolde", name = "Ysolde the Warden", cardTypeId = 4 } },
                road = new CampaignRoad { id = road, patron = "ysolde", state = state, stop = new CampaignStop { kind = "TOWN" },
                    nodes = new[] { new CampaignNode { id = "hearth", land = "vale", current = true } } },
            };
            // A new director each call, sharing only the prefs store keyed by the account, so
            // whatever is remembered between calls comes through that store; lines are dismissed
            // until none is current.
            List<string> Said(long road, string state)
            {
                var director = new DialogueDirector(book, new PrefsSeenLines(() => account));
                director.Observe(State(road, state));
                var said = new List<string>();
                for (; director.Current != null; director.Dismiss()) said.Add(director.Current.Text);
                return said;
            }

            Assert.Equal(new[] { "Take something for the road. The vale gives what it can." }, Said(1, "GIFT"));
            Assert.Empty(Said(1, "GIFT"));
            Assert.Equal(new[] { "Rest while you can, and buy what you need." }, Said(1, "STOP"));
            // On a new road its lines are said again, but a line once per account is not; another account hears everything.
            Assert.Single(Said(2, "GIFT"));
            Assert.Empty(Said(2, "STOP"));
            // The key for the once-per-account stop line is unseen under another account.
            Assert.False(new PrefsSeenLines(() => account + "-other").Seen("ysolde-stop"));

            // Only one road's reads are kept.
            var seen = new HashSet<string> { "road:1:a", "road:2:b", "ysolde-stop" };
            // With "road:2:c" as the current road's key, "road:1:a" is dropped, while "road:2:b"
            // and the key with no road prefix stay.
            PrefsSeenLines.ForgetOtherRoads(seen, "road:2:c");
            Assert.Equal(new[] { "road:2:b", "ysolde-stop" }, seen.OrderBy(k => k));
        }
    }
}
