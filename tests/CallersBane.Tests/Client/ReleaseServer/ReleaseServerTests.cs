/*
 * Checks that a release build, marked by build_info.txt in the data folder, connects at start to
 * the server named on its list's "release" line, and checks how ServerPin decides pinning and
 * early connection from its two flags. The first test points the engine's streaming assets and
 * resource root at a temporary folder, then drives the login form through EngineLoop against a
 * LoopbackServer that uses RememberMeTests' greeting and replies. EngineLoop is reset on
 * construction and in Dispose, so no scene or connection carries from one test into the next.
 */
extern alias client;
using System;
using System.IO;
using System.Linq;
using client::CallersBane.Client.Expansion.ReleaseServer;
using UnityEngine;
using Xunit;
using App = client::App;
using Login = client::Login;
using LoginServer = client::LoginServer;
using RememberMeTests = CallersBane.Tests.Client.RememberMe.RememberMeTests;
using SceneLoader = client::SceneLoader;

namespace CallersBane.Tests.Client.ReleaseServer
{
    /// <summary>A release build (build_info.txt in the data folder) pinned to the server its list names "release".</summary>
    [Collection("Engine")]
    public class ReleaseServerTests : IDisposable
    {
        /// <summary>
        /// A folder unique to each test instance, so that build_info.txt and servers.txt from one
        /// run never reach another; Dispose deletes it with everything written under it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cb-release-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The engine paths as they were before the test. Dispose puts them back because the first
        /// test redirects both to dir.
        /// </summary>
        private readonly string streaming = Application.streamingAssetsPath, resources = Resources.Root;

        public ReleaseServerTests() => EngineLoop.Reset();

        public void Dispose()
        {
            EngineLoop.Reset();
            Application.streamingAssetsPath = streaming;
            Resources.Root = resources;
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void AReleasePinsItsServerConnectsAtStartAndSignsInOnThatConnection()
        {
            // The list that ships with the client points at this machine.
            Assert.Equal("127.0.0.1", ServerPin.From(Resources.Load<TextAsset>(LoginServer.ShippedList).text, true, true).Address.ip);

            using var server = new LoopbackServer(RememberMeTests.Greeting, RememberMeTests.Answer);
            Directory.CreateDirectory(Path.Combine(dir, "Game_Data", "StreamingAssets"));
            File.WriteAllText(Path.Combine(dir, "Game_Data", "build_info.txt"), "build 202601010000\nplatform windows-x64\n");
            // Two servers on the list, and the release line names the second, so the only
            // connection that can reach the loopback server is one made to the pinned "Ours".
            File.WriteAllText(Path.Combine(dir, "servers.txt"), "server Elsewhere 127.0.0.1:1\nserver Ours 127.0.0.1:" + server.Port + "\nrelease Ours\n");
            Application.streamingAssetsPath = Path.Combine(dir, "Game_Data", "StreamingAssets");
            Resources.Root = dir;

            EngineLoop.Create<Login>("_Login");
            // The connection must be made before any text is entered or any button is clicked.
            Assert.True(RememberMeTests.Run(() => App.Communicator.IsConnected));
            // The server is not asked for: the name and the password are the form's only fields.
            EngineLoop.EnterText("Ann");
            EngineLoop.EnterText("secret");
            EngineLoop.Click(Login.SignIn);
            Assert.True(RememberMeTests.Run(() => SceneLoader.getScene() == "_Lobby" && App.MyProfile.ProfileInfo != null));
            // A request's name is the fourth piece when it is split on quotes:
            // {"msg":"FirstConnect",... splits into "{", "msg", ":", "FirstConnect". Pings are
            // dropped because how many arrive depends on timing.
            Assert.Equal(new[] { "FirstConnect", "JoinLobby" }, server.Requests.Select(r => r.Split('"')[3]).Where(m => m != "Ping"));
        }

        [Fact]
        public void OnlyAReleaseWithAReleaseServerIsPinnedAndNoAutologinKeepsItFromConnecting()
        {
            const string list = "server A 127.0.0.1:9001\nserver B 127.0.0.1:9002\nrelease B\n";
            // With the first flag false the pin is still not made (see below); here the first flag
            // is true and the second false, so B is pinned with its port but is not connected at
            // start.
            ServerPin pin = ServerPin.From(list, true, false);
            Assert.Equal("B", pin.Name);
            Assert.Equal(9002, pin.Address.port);
            Assert.False(pin.ConnectsAtStart);
            // The same list with the first flag false gives no pin at all, even with the second
            // flag true.
            Assert.False(ServerPin.From(list, false, true).Pinned);
            // A list without a release line gives no connection at start, even with both flags
            // set.
            Assert.False(ServerPin.From("server A 127.0.0.1:9001\n", true, true).ConnectsAtStart);
        }
    }
}
