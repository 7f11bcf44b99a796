using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using CallersBane.Gameplay;
using CallersBane.Server.Campaign;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>The server: the campaign road host on the content folder beside it, over the protocol.</summary>
    public class CampaignHostTests : IDisposable
    {
        private readonly ServerProcess server = ServerProcess.Start(null, "-Dcampaign.dir=" + ContentDir());

        public void Dispose() => server.Dispose();

        private static string ContentDir()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "006_platform", "data", "campaign")))
                    return Path.Combine(dir.FullName, "006_platform", "data", "campaign");
            throw new DirectoryNotFoundException("006_platform/data/campaign");
        }

        private static string Msg(JsonNode m) => m?["msg"]?.ToString();

        /// <summary>Sends an action; on its Ok, the road of the CampaignInfo pushed after it.</summary>
        private static JsonNode Act(GameClient player, string msg, object fields = null)
        {
            while (player.WaitFor("CampaignInfo", 0) != null) { }
            var answer = player.Request(msg, fields);
            Assert.True(Msg(answer) == "Ok", msg + ": " + answer?["info"]);
            return player.WaitFor("CampaignInfo")["campaign"]["road"];
        }

        private static string Fails(GameClient player, string msg, object fields = null)
        {
            var answer = player.Request(msg, fields);
            Assert.Equal("Fail", Msg(answer));
            return answer["info"].ToString();
        }

        private GameClient Admin()
        {
            var admin = server.Connect();
            admin.SignIn(ServerProcess.Admin, ServerProcess.AdminPassword);
            admin.Send("RoomEnter", new { roomName = "road-admin" });
            admin.WaitFor("RoomEnter");
            return admin;
        }

        /// <summary>A new road with the content's open patron, its gift relic taken.</summary>
        private static JsonNode Begin(GameClient player)
        {
            var road = Act(player, "CampaignStart", new { patron = "ysolde" });
            Assert.Equal("GIFT", road["state"].ToString());
            road = Act(player, "CampaignChoose", new { choice = "gift:" + road["gift"][0]["id"] });
            Assert.Equal("MAP", road["state"].ToString());
            Assert.Single(road["relics"].AsArray());
            return road;
        }

        [Fact]
        public void ARoadFromItsPatronToItsCloseKeepingAScroll()
        {
            using var player = server.SignInNew("caller");
            using var admin = Admin();
            Assert.Equal("ysolde", player.WaitFor("CampaignInfo")["campaign"]["patrons"][0]["id"].ToString());
            var road = Begin(player);

            // The town: a stop that is left again.
            road = Act(player, "CampaignMove", new { node = "hearth" });
            Assert.Equal("TOWN", road["stop"]["kind"].ToString());
            Assert.Equal("MAP", Act(player, "CampaignLeave")["state"].ToString());

            // The shrine's story asks; facing its guardian is a battle the admin wins for the player.
            road = Act(player, "CampaignMove", new { node = "shrine" });
            Assert.Equal("STORY", road["state"].ToString());
            road = Act(player, "CampaignChoose", new { choice = "answer:0" });
            Assert.Equal("FIGHT", road["state"].ToString());
            Assert.Equal("shrine-guardian", road["battle"]["ref"].ToString());
            // It is won in the player's own turn: the game ends as the robot's loss.
            string color = Fight(player);
            player.Send("EndPhase");
            Assert.NotNull(player.WaitFor(m => BattleTests.Effect(m, "TurnBegin")?["color"]?.ToString() == color, 60000));
            Assert.Contains("wins", Say(admin, "/campaign win " + player.Name));
            Assert.Equal(color, BattleTests.Effect(player.WaitFor(m => BattleTests.Effect(m, "EndGame") != null), "EndGame")["winner"].ToString());
            Assert.Equal("That player's campaign has no battle now.", Say(admin, "/campaign win " + player.Name));
            road = player.WaitFor(m => Msg(m) == "CampaignInfo" && m["campaign"]["road"]?["state"]?.ToString() == "PICK")["campaign"]["road"];
            int deck = road["deck"].AsArray().Count, copies = (int)road["offerCopies"][0];
            road = Act(player, "CampaignPick", new { card = (int)road["offer"][0] });
            Assert.Equal(deck + copies, road["deck"].AsArray().Count);

            // The story's relic choice: the gift is given up again.
            Assert.Equal("TITHE", Act(player, "CampaignChoose", new { choice = "answer:0" })["state"].ToString());
            road = Act(player, "CampaignChoose", new { choice = "tithe:" + road["relics"][0]["id"] });
            Assert.Equal("MAP", road["state"].ToString());
            Assert.Empty(road["relics"].AsArray());

            // The keep's final battle is lost by a surrender; the scroll bound is kept when the road is closed.
            road = Act(player, "CampaignMove", new { node = "keep" });
            Assert.Equal("FINAL", road["battle"]["kind"].ToString());
            Fight(player);
            player.Send("Surrender");
            road = player.WaitFor(m => Msg(m) == "CampaignInfo" && m["campaign"]["road"]?["state"]?.ToString() == "LOST", 30000)["campaign"]["road"];
            int kept = (int)road["end"]["keepable"][0];
            Assert.Null(Act(player, "CampaignClose", new { keep = new[] { kept } }));
            player.Send("CampaignInfo");
            Assert.Equal(kept, (int)player.WaitFor("CampaignInfo")["campaign"]["patrons"][0]["kept"].AsArray().Single());
        }

        [Fact]
        public void AnUnreachableMoveIsRefusedAndAnAbandonEndsTheRoad()
        {
            using var player = server.SignInNew("walker");
            player.WaitFor("CampaignInfo");
            Assert.Equal("You are not on a road.", Fails(player, "CampaignMove", new { node = "shrine" }));
            Begin(player);
            // The seat is shut until the story's goal is done; a place with no road from here is out of reach.
            Assert.Equal("Its gates are shut to you, for now.", Fails(player, "CampaignMove", new { node = "keep" }));
            Assert.Equal("You can't get there from here.", Fails(player, "CampaignMove", new { node = "mirewick" }));
            Assert.Equal("There is no battle to fight now.", Fails(player, "CampaignFight"));
            Assert.Equal("You are already on a road.", Fails(player, "CampaignStart", new { patron = "ysolde" }));

            var road = Act(player, "CampaignAbandon");
            Assert.Equal("ABANDONED", road["end"]["outcome"].ToString());
            Assert.Equal("The road is over.", Fails(player, "CampaignMove", new { node = "shrine" }));
            Assert.Null(Act(player, "CampaignClose"));
        }

        /// <summary>The engine on the content, in this process: static, so no server is started for it.</summary>
        [Fact]
        public static void AMagicMerchantStocksNoCreature()
        {
            CardDatabase cards = GameContent.Cards(false);
            var engine = new RoadEngine(CampaignContentLoader.FromDirectory(ContentDir(), new List<string>()), cards);
            Road road = engine.Start(1, "ysolde", 7, 0);
            engine.Choose(road, RoadEngine.GiftChoice + road.Gift[0], 0);
            road.Dealt["s1"] = new DealtStop(StopKind.Merchant, null);
            engine.Move(road, "s1");
            Assert.Equal(StopKind.Merchant, road.Stop.Kind);
            Assert.NotEmpty(road.Stop.Items);
            Assert.DoesNotContain(road.Stop.Items, i => cards.ById(int.Parse(i.Ref)).Kind == CardKind.CREATURE);
            MerchantItem item = road.Stop.Items[0];
            int gold = road.Gold, deck = road.Deck.Count;
            engine.Choose(road, RoadEngine.ItemChoice + 0, 0);
            Assert.Equal(gold - item.Price, road.Gold);
            Assert.Equal(deck + item.Copies, road.Deck.Count);
        }

        /// <summary>Asks for the road's battle, is sent to it (this server) and joins it: the player's color.</summary>
        private string Fight(GameClient player)
        {
            player.Send("CampaignFight");
            var redirect = player.WaitFor(m => Msg(m) == "BattleRedirect" || Msg(m) == "Fail");
            Assert.True(Msg(redirect) == "BattleRedirect", redirect.ToJsonString());
            player.Send("JoinBattle");
            return player.WaitFor("GameInfo")["color"].ToString();
        }

        private static string Say(GameClient admin, string text)
        {
            admin.Send("RoomChatMessage", new { roomName = "road-admin", text });
            return admin.WaitFor("CliResponse")["text"].ToString();
        }
    }
}
