/*
 * Signs in against a game server process that the test starts with a campaign folder found
 * relative to the test binaries. It tries a wrong password first, then the admin's. The wrong one
 * must leave the client on the login scene, disconnected, with the server's failure text in a
 * popup. The right one must reach the lobby with the profile, card types, campaign and tournament
 * state all received, and with no popup and no engine error left.
 */
extern alias client;
using System;
using System.IO;
using System.Threading;
using CallersBane.Tests.Server;
using client::CallersBane.Client.Expansion.Campaign;
using UnityEngine;
using Xunit;
using App = client::App;
using CardTypeManager = client::CardTypeManager;
using Login = client::Login;
using SceneLoader = client::SceneLoader;

namespace CallersBane.Tests.Client
{
    /// <summary>The client's sign in against the real game server (006), started by this test with its campaign.</summary>
    [Collection("Engine")]
    public class SignInServerTests : IDisposable
    {
        public SignInServerTests() => EngineLoop.Reset();

        public void Dispose() => EngineLoop.Reset();

        /// <summary>
        /// Up to 1000 frames, 5 ms apart.
        /// </summary>
        private static bool Run(Func<bool> done, int frames = 1000) => Frames.Until(done, frames, 5);

        private static void SignIn(int port, string password)
        {
            EngineLoop.EnterText("127.0.0.1:" + port);
            EngineLoop.EnterText(ServerProcess.Admin);
            EngineLoop.EnterText(password);
            EngineLoop.Click(Login.SignIn);
        }

        [Fact]
        public void AWrongPasswordShowsTheServersFailureAndTheRightOneReachesTheLobbyWithItsMessages()
        {
            string campaign = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../006_platform/data/campaign"));
            // The server is disposed at the end of the test through using.
            using var server = ServerProcess.Start(null, "-Dcampaign.dir=" + campaign);
            EngineLoop.Create<Login>("_Login");
            EngineLoop.Frame();

            SignIn(server.Port, "wrong");
            Assert.True(Run(() => App.Popups.Text != null));
            Assert.Equal("Incorrect username or password", App.Popups.Text);
            Assert.Equal("_Login", SceneLoader.getScene());
            // A failed sign-in leaves no connection open.
            Assert.False(App.Communicator.IsConnected);

            // The popup is dismissed first, because the end of the test expects App.Popups.Text to
            // be null.
            EngineLoop.Click("Ok");
            SignIn(server.Port, ServerProcess.AdminPassword);
            // The assert's message is the popup text, so a failed sign-in reports the server's own
            // reason. The lobby alone is not enough: the wait also lasts until the tournament and
            // campaign models have state.
            Assert.True(Run(() => SceneLoader.getScene() == "_Lobby" && App.Tournaments.Model.State != null && App.CallersRoad.Model.State != null), App.Popups.Text);
            Assert.Equal(ServerProcess.Admin, App.MyProfile.ProfileInfo.name);
            // The admin is expected to be allowed to play the campaign.
            Assert.True(CampaignHub.AdminPlays);
            Assert.NotEmpty(CardTypeManager.getInstance().getAll());
            Assert.True(App.CallersRoad.Model.ServerHasCampaign);
            Assert.True(App.Tournaments.Model.ServerHasTournaments);
            Assert.Null(App.Popups.Text);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
