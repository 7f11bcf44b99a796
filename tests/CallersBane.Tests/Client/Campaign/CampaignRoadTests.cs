extern alias client;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CallersBane.Tests.Server;
using client::CallersBane.Client.Expansion.Campaign;
using UnityEngine;
using Xunit;
using App = client::App;
using Login = client::Login;
using LobbyMenu = client::LobbyMenu;
using SceneLoader = client::SceneLoader;

namespace CallersBane.Tests.Client.Campaign
{
    /// <summary>The campaign road screens on the engine stand-in, against the game server with its campaign content.</summary>
    [Collection("Engine")]
    public class CampaignRoadTests : IDisposable
    {
        public CampaignRoadTests()
        {
            EngineLoop.Reset();
            EngineLoop.FrameTime = 0.05f;
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            EngineLoop.FrameTime = 1f / 60f;
        }

        private static CampaignHub Hub => App.CallersRoad;
        private static CampaignRoad Road => Hub.Model.Road;
        private static string State => Road?.state;

        /// <summary>The music the client plays (there is no sound device to ask).</summary>
        private static string Music => (string)typeof(client::AudioScript).GetField("music", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App.AudioScript);

        /// <summary>What the screen shows, for a failure.</summary>
        private static string Why() => "the road is " + State + " at " + Road?.at + ", popup " + App.Popups.Text + ", line " + Hub.Voices.Current?.Text
            + ", moment " + Hub.Moments.Current?.Kind + "\n" + string.Join("\n", EngineLoop.Errors);

        private static bool Run(Func<bool> done, int frames = 2000) => Frames.Until(done, frames, 5);

        /// <summary>Lets the moments play out and reads each line the road says (Space), until the screen waits on the player.</summary>
        private static void Settle()
        {
            for (int quiet = 0, i = 0; quiet < 10 && i < 2000; i++)
            {
                bool saying = State != "FIGHT" && Hub.Voices.Current != null && Hub.Moments.Current == null;
                if (saying && i % 4 == 0) EngineLoop.PressKey(KeyCode.Space);
                quiet = saying || Hub.Moments.Current != null ? 0 : quiet + 1;
                EngineLoop.Frame();
                Thread.Sleep(2);
            }
        }

        private static MapCamera Camera()
        {
            RoadScreen screen = UnityEngine.Object.FindObjectsByType<RoadScreen>(FindObjectsSortMode.None).Single();
            return (MapCamera)typeof(RoadScreen).GetField("camera", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
        }

        /// <summary>Clicks where the node is drawn on the map, standing further off until it is in view.</summary>
        private static void ClickNode(string id)
        {
            Settle();
            MapCamera camera = Camera();
            HexCell cell = RoadScreen.LoadMap().NodeCells[id];
            Rect map = new HudLayout(Screen.width, Screen.height, 0f).Map;
            for (int i = 0; i < 8; i++)
            {
                Run(() => !camera.Seeking, 200);
                Vector2 at = camera.ToScreen(HexGeometry.FaceCentre(cell));
                if (map.Contains(at) && new Rect(map.x + 60f, map.y + 60f, map.width - 280f, map.height - 120f).Contains(at))
                {
                    EngineLoop.ClickAt(at.x, at.y);
                    return;
                }
                EngineLoop.Click("-");
                EngineLoop.Frame();
            }
            Assert.Fail(id + " is never in view");
        }

        private static void Press(string label, Func<bool> then)
        {
            EngineLoop.Click(label);
            Assert.True(Run(then, 3000), label + ": " + Why());
        }

        private static void Hire()
        {
            Rect window = new HudLayout(Screen.width, Screen.height, 0f).Window;
            Assert.True(Run(() => Hub.Model.State != null && Road == null));
            Settle();
            EngineLoop.ClickAt(window.x + window.width * 0.25f, window.center.y + window.height * 0.1f);
            Assert.True(Run(() => State == "GIFT"), Why());
            Settle();
            Press("Take it", () => State == "MAP" && Road.relics.Length == 1);
        }

        private static void Shop()
        {
            ClickNode("hearth");
            Assert.True(Run(() => State == "STOP" && Road.stop.kind == "TOWN"));
            Settle();
            int scrolls = Road.deck.Length;
            Press("Buy", () => Road.deck.Length > scrolls || Road.relics.Length > 1);
            Settle();
            Press("Back to the road", () => State == "MAP");
        }

        private static void FaceTheGuardian()
        {
            ClickNode("shrine");
            Assert.True(Run(() => State == "STORY"), Why());
            Settle();
            Press("Face the guardian", () => State == "FIGHT");
            Settle();
        }

        private static string CampaignDir()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "006_platform", "data", "campaign")))
                    return Path.Combine(dir.FullName, "006_platform", "data", "campaign");
            throw new DirectoryNotFoundException("006_platform/data/campaign");
        }

        [Fact]
        public void ARoadFromThePatronToTheEndScreen()
        {
            var server = ServerProcess.Start(null, "-Dcampaign.dir=" + CampaignDir());
            try
            {
                EngineLoop.Create<Login>("_Login");
                EngineLoop.Frame();
                EngineLoop.EnterText("127.0.0.1:" + server.Port);
                EngineLoop.EnterText(ServerProcess.Admin);
                EngineLoop.EnterText(ServerProcess.AdminPassword);
                EngineLoop.Click(Login.SignIn);
                Assert.True(Run(() => SceneLoader.getScene() == "_Lobby" && Hub.Model.ServerHasCampaign));

                // The arena button opens the road; the patron starts it, and the gift is taken.
                float size = Screen.height * 0.3f, top = LobbyMenu.getMenuRect().yMax + Screen.height * 0.1f;
                EngineLoop.ClickAt(Screen.width * 0.5f - size * 0.6f, top + size * 0.5f);
                Assert.True(Run(() => SceneLoader.getScene() == CampaignHooks.Scene));
                Hire();
                Assert.False(Assert.Single(Road.goals).done);
                Assert.Equal("@Campaign/Music/Map_Growth", Music);

                // The map zooms by key and wheel, and pans by the arrows.
                MapCamera camera = Camera();
                Assert.True(Run(() => !camera.Seeking));
                float scale = camera.Scale;
                EngineLoop.PressKey(KeyCode.Minus);
                EngineLoop.Frame();
                Assert.Equal(scale * 0.8f, camera.Scale, 3);
                EngineLoop.Send(new Event { type = EventType.ScrollWheel, mousePosition = new HudLayout(Screen.width, Screen.height, 0f).Map.center, delta = new Vector2(0f, -3f) });
                EngineLoop.Frame();
                Assert.Equal(scale, camera.Scale, 3);
                Vector2 centre = camera.Centre;
                EngineLoop.HoldKey(KeyCode.RightArrow, true);
                EngineLoop.Run(3);
                EngineLoop.HoldKey(KeyCode.RightArrow, false);
                Assert.True(camera.Centre.x > centre.x);

                // A place out of reach fails in a popup.
                Hub.Move("keep");
                Assert.True(Run(() => App.Popups.Text != null));
                Assert.Equal("Its gates are shut to you, for now.", App.Popups.Text);
                Press("OK", () => App.Popups.Text == null);

                // The town's market sells, and the road waits while the player is in the lobby.
                Shop();
                Press("Save and Quit", () => SceneLoader.getScene() == "_Lobby");
                EngineLoop.ClickAt(Screen.width * 0.5f - size * 0.6f, top + size * 0.5f);
                Assert.True(Run(() => SceneLoader.getScene() == CampaignHooks.Scene));

                // The shrine's story asks, its guardian is beaten (the admin's win), a scroll is bound and a relic given.
                FaceTheGuardian();
                Assert.True(Road.goals.Single().done);
                Press("Win (admin)", () => State == "PICK");
                Settle();
                Press("Bind", () => State == "STORY");
                Settle();
                Press("Leave an offering", () => State == "TITHE");
                Press("Give it", () => State == "MAP" && Road.relics.Length == 0);
                Settle();

                // The seat's final battle ends the road, and the end screen starts another.
                ClickNode("keep");
                Assert.True(Run(() => State == "FIGHT" && Road.battle.kind == "FINAL"));
                // The music crosses over to the land the party stands in.
                Assert.True(Run(() => Music == "@Campaign/Music/Map_Decay"));
                Settle();
                Press("Win (admin)", () => State == "WON");
                Settle();
                Assert.Equal("Peace in the Fen", Road.end.title);
                Press("Start a new campaign", () => Hub.Model.State.road == null && Hub.Model.State.fulfilled == 1);
                // The server counts the fulfilled contract as an achievement.
                Assert.True(Run(() => App.Popups.Text != null));
                Assert.Equal("Fulfil 1 contract.", App.Popups.Text);
                Press("OK", () => App.Popups.Text == null);

                // A second road's battle is fought on the battle screen and given up; what it bound may be kept.
                Hire();
                Shop();
                FaceTheGuardian();
                Press("Fight", () => SceneLoader.getScene() == "_BattleMode");
                Assert.True(Run(() => Music == "@Campaign/Music/Battle_Growth"));
                EngineLoop.Click("Surrender");
                Press("Leave", () => SceneLoader.getScene() == CampaignHooks.Scene && State == "LOST");
                Settle();
                int kept = Road.end.keepable[0];
                Press("Pick for next campaign", () => SceneLoader.getScene() == "_DeckBuilderView");
                client::CardType type = client::CardTypeManager.getInstance().get(kept);
                Press(type.name + "  (" + new client::Card(1, type).getCostTotal() + ")", () => EngineLoop.PendingClicks == 0);
                Press("Keep 1", () => SceneLoader.getScene() == CampaignHooks.Scene && Hub.Model.State.road == null);
                Assert.Equal(new[] { kept }, Hub.Model.State.patrons[0].kept);

                // A third road is broken off after the Ok, and the end screen leaves for the lobby.
                Hire();
                EngineLoop.Click("Break the contract");
                Assert.True(Run(() => App.Popups.Text != null));
                Press("Break it", () => State == "ABANDONED");
                Settle();
                Press("Leave", () => SceneLoader.getScene() == "_Lobby");
                Assert.Empty(EngineLoop.Errors);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
