/*
 * Checks the Communicator round trip over loopback: a request is written as the server reads it,
 * and each reply in a batch is parsed into its own message class and handed to the listener.
 */
extern alias client;
using System;
using System.Threading;
using UnityEngine;
using Xunit;
using Communicator = client::Communicator;
using FailMessage = client::FailMessage;
using ICommListener = client::ICommListener;
using Message = client::Message;
using MessageParser = client::MessageParser;
using OnConnectData = client::OnConnectData;

namespace CallersBane.Tests.Client
{
    /// <summary>The client (001) on the engine stand-in, against a server on loopback. The engine is one per process.</summary>
    [Collection("Engine")]
    public class ClientTests : IDisposable
    {
        /// <summary>
        /// Sent by the loopback server on connect; it reaches the listener as the first message.
        /// </summary>
        private const string Greeting = "{\"msg\":\"ServerInfo\",\"version\":\"3.0.0\",\"roles\":\"LOBBY,GAME\"}\n\n";

        public ClientTests() => EngineLoop.Reset();

        public void Dispose() => EngineLoop.Reset();

        /// <summary>Frames at real-time pace until done holds or the seconds run out.</summary>
        private static bool Run(Func<bool> done, float seconds = 10f) => Frames.Until(done, (int)(seconds * 100), 10);

        /// <summary>
        /// Records every message handed to it, in arrival order; connect notices are ignored.
        /// </summary>
        private sealed class Heard : ICommListener
        {
            public readonly System.Collections.Generic.List<Message> Messages = new System.Collections.Generic.List<Message>();
            public void handleMessage(Message msg) => Messages.Add(msg);
            public void onConnect(OnConnectData data) { }
        }

        [Fact]
        public void ARequestGoesOutAsTheServerReadsItAndItsReplyComesBackAsItsClass()
        {
            // Every request is answered with three messages at once: a Fail whose info holds
            // escaped quotes, a message with no client class, and campaign info.
            using var server = new LoopbackServer(Greeting, request => "{\"msg\":\"Fail\",\"op\":\"CampaignChoose\",\"info\":\"No such \\\"choice\\\"\"}\n\n"
                + "{\"msg\":\"NoClientClass\"}\n\n{\"msg\":\"CampaignInfo\",\"campaign\":{\"road\":{\"state\":\"STORY\",\"gold\":12}}}\n\n");
            var communicator = EngineLoop.Create<Communicator>();
            var heard = new Heard();
            communicator.addListener(heard);
            Assert.True(communicator.connect("127.0.0.1", server.Port));

            Assert.True(communicator.send(new client::CampaignChooseMessage("gift:ring", 5)));
            Assert.True(server.Requests.TryTake(out var request, 5000));
            Assert.Equal("{\"msg\":\"CampaignChoose\",\"choice\":\"gift:ring\",\"card\":5}", request);

            // Four messages arrive (the greeting and three replies) but only three are heard: the
            // one with no client class is not delivered.
            Assert.True(Run(() => heard.Messages.Count == 3));
            Assert.IsType<client::ServerInfoMessage>(heard.Messages[0]);
            var fail = Assert.IsType<FailMessage>(heard.Messages[1]);
            // isType ties the Fail's op to the request class it answers.
            Assert.True(fail.isType(typeof(client::CampaignChooseMessage)));
            Assert.Equal("No such \"choice\"", fail.info);
            var info = Assert.IsType<client::CampaignInfoMessage>(heard.Messages[2]);
            Assert.Equal(12, info.campaign.road.gold);
            // A field only the server fills is never sent.
            Assert.Equal("{\"msg\":\"CampaignInfo\"}", MessageParser.serialize(info));
        }
    }
}
