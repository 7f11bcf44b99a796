extern alias client;
using System;
using System.Threading;
using client::CallersBane.Client.Expansion.Campaign;
using UnityEngine;
using Xunit;
using App = client::App;
using CardTypeManager = client::CardTypeManager;
using Communicator = client::Communicator;
using FailMessage = client::FailMessage;
using ICommListener = client::ICommListener;
using LoginMessage = client::LoginMessage;
using Login = client::Login;
using Message = client::Message;
using MessageParser = client::MessageParser;
using OnConnectData = client::OnConnectData;
using SceneLoader = client::SceneLoader;

namespace CallersBane.Tests.Client
{
    /// <summary>The client (001) on the engine stand-in, against a server on loopback. The engine is one per process.</summary>
    [Collection("Engine")]
    public class ClientTests : IDisposable
    {
        private const string Greeting = "{\"msg\":\"ServerInfo\",\"version\":\"3.0.0\",\"roles\":\"LOBBY,GAME\"}\n\n";

        public ClientTests() => EngineLoop.Reset();

        public void Dispose() => EngineLoop.Reset();

        /// <summary>Frames at real-time pace until done holds or the seconds run out.</summary>
        private static bool Run(Func<bool> done, float seconds = 10f)
        {
            for (float waited = 0f; waited < seconds && !done(); waited += 0.01f)
            {
                EngineLoop.Frame();
                Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>A game server's sign in: Fail for a wrong password, else the card types and profile before Ok; the lobby's data on JoinLobby.</summary>
        private static string Server(string request)
        {
            if (request.Contains("\"msg\":\"FirstConnect\""))
                return request.Contains("\"password\":\"" + LoginMessage.hashPassword("secret") + "\"")
                    ? "{\"msg\":\"CardTypes\",\"cardTypes\":[{\"id\":7,\"name\":\"Pebble\",\"kind\":\"creature\",\"costGrowth\":2}]}\n\n"
                      + "{\"msg\":\"ProfileInfo\",\"profile\":{\"id\":3,\"name\":\"Ann\",\"adminRole\":\"Admin\"}}\n\n{\"msg\":\"Ok\",\"op\":\"FirstConnect\"}\n\n"
                    : "{\"msg\":\"Fail\",\"op\":\"FirstConnect\",\"info\":\"Incorrect username or password\"}\n\n";
            if (request.Contains("\"msg\":\"JoinLobby\""))
                return "{\"msg\":\"CampaignInfo\",\"campaign\":{}}\n\n{\"msg\":\"TournamentInfo\",\"tournament\":{\"id\":4}}\n\n{\"msg\":\"Ok\",\"op\":\"JoinLobby\"}\n\n";
            return null;
        }

        private static void SignIn(int port, string password)
        {
            EngineLoop.Create<Login>("_Login");
            EngineLoop.Frame();
            EngineLoop.EnterText("127.0.0.1:" + port);
            EngineLoop.EnterText("Ann");
            EngineLoop.EnterText(password);
            EngineLoop.Click(Login.SignIn);
        }

        [Fact]
        public void SignsInAndReachesTheLobbyWithItsData()
        {
            using var server = new LoopbackServer(Greeting, Server);
            SignIn(server.Port, "secret");

            Assert.True(Run(() => SceneLoader.getScene() == "_Lobby" && App.Tournaments.Model.State != null));
            Assert.Equal("Ann", App.MyProfile.ProfileInfo.name);
            Assert.True(CampaignHub.AdminPlays);
            Assert.Equal("Pebble", CardTypeManager.getInstance().get(7).name);
            Assert.True(App.CallersRoad.Model.ServerHasCampaign);
            Assert.Null(App.Popups.Text);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void AWrongPasswordShowsTheServersFailure()
        {
            using var server = new LoopbackServer(Greeting, Server);
            SignIn(server.Port, "wrong");

            Assert.True(Run(() => App.Popups.Text != null));
            Assert.Equal("Incorrect username or password", App.Popups.Text);
            Assert.Equal("_Login", SceneLoader.getScene());
            Assert.False(App.Communicator.IsConnected);
        }

        private sealed class Heard : ICommListener
        {
            public readonly System.Collections.Generic.List<Message> Messages = new System.Collections.Generic.List<Message>();
            public void handleMessage(Message msg) => Messages.Add(msg);
            public void onConnect(OnConnectData data) { }
        }

        [Fact]
        public void ARequestGoesOutAsTheServerReadsItAndItsReplyComesBackAsItsClass()
        {
            using var server = new LoopbackServer(Greeting, request => "{\"msg\":\"Fail\",\"op\":\"CampaignChoose\",\"info\":\"No such \\\"choice\\\"\"}\n\n"
                + "{\"msg\":\"NoClientClass\"}\n\n{\"msg\":\"CampaignInfo\",\"campaign\":{\"road\":{\"state\":\"STORY\",\"gold\":12}}}\n\n");
            var communicator = EngineLoop.Create<Communicator>();
            var heard = new Heard();
            communicator.addListener(heard);
            Assert.True(communicator.connect("127.0.0.1", server.Port));

            Assert.True(communicator.send(new client::CampaignChooseMessage("gift:ring", 5)));
            Assert.True(server.Requests.TryTake(out var request, 5000));
            Assert.Equal("{\"msg\":\"CampaignChoose\",\"choice\":\"gift:ring\",\"card\":5}", request);

            Assert.True(Run(() => heard.Messages.Count == 3));
            Assert.IsType<client::ServerInfoMessage>(heard.Messages[0]);
            var fail = Assert.IsType<FailMessage>(heard.Messages[1]);
            Assert.True(fail.isType(typeof(client::CampaignChooseMessage)));
            Assert.Equal("No such \"choice\"", fail.info);
            var info = Assert.IsType<client::CampaignInfoMessage>(heard.Messages[2]);
            Assert.Equal(12, info.campaign.road.gold);
            // A field only the server fills is never sent.
            Assert.Equal("{\"msg\":\"CampaignInfo\"}", MessageParser.serialize(info));
        }
    }
}
