/*
 * Tests remembering a sign-in. After one sign-in with Remember me ticked, a new start on the same
 * server signs in again with no input, while a start on another server or an automated run does
 * not. Answer scripts the loopback server: a FirstConnect carrying the hash of "secret" gets Ann's
 * profile and an Ok, any other FirstConnect gets a failure, a JoinLobby gets an Ok, and anything
 * else gets no reply. Saved logins and the autologin variable are cleared before and after each
 * test, so a login kept by one test cannot sign in another.
 */
extern alias client;
using System;
using System.Linq;
using System.Threading;
using client::CallersBane.Client.Expansion.RememberMe;
using UnityEngine;
using Xunit;
using App = client::App;
using Login = client::Login;
using LoginMessage = client::LoginMessage;
using SceneLoader = client::SceneLoader;

namespace CallersBane.Tests.Client.RememberMe
{
    /// <summary>"Remember me" at sign in, on the engine stand-in against a server on loopback.</summary>
    [Collection("Engine")]
    public class RememberMeTests : IDisposable
    {
        /// <summary>
        /// Public, together with Answer and Run, so that ReleaseServerTests greets and answers its
        /// server the same way.
        /// </summary>
        public const string Greeting = "{\"msg\":\"ServerInfo\",\"version\":\"3.0.0\",\"roles\":\"LOBBY,GAME\"}\n\n";

        public RememberMeTests()
        {
            EngineLoop.Reset();
            new PlayerPrefsLoginStore().Clear();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            new PlayerPrefsLoginStore().Clear();
            Environment.SetEnvironmentVariable(AutoLogin.DisableVariable, null);
        }

        /// <summary>Ann signs in with the password "secret"; the lobby is entered.</summary>
        public static string Answer(string request) =>
            request.Contains("\"msg\":\"FirstConnect\"")
                ? request.Contains("\"password\":\"" + LoginMessage.hashPassword("secret") + "\"")
                    ? "{\"msg\":\"ProfileInfo\",\"profile\":{\"id\":3,\"name\":\"Ann\"}}\n\n{\"msg\":\"Ok\",\"op\":\"FirstConnect\"}\n\n"
                    : "{\"msg\":\"Fail\",\"op\":\"FirstConnect\",\"info\":\"Incorrect username or password\"}\n\n"
                : request.Contains("\"msg\":\"JoinLobby\"") ? "{\"msg\":\"Ok\",\"op\":\"JoinLobby\"}\n\n" : null;

        /// <summary>Frames at real-time pace until done holds or the seconds run out.</summary>
        public static bool Run(Func<bool> done, float seconds = 10f) => Frames.Until(done, (int)(seconds * 100), 10);

        [Fact]
        public void ASignInKeptByRememberMeSignsInAgainAtStartOnItsServer()
        {
            using var server = new LoopbackServer(Greeting, Answer);
            string address = "127.0.0.1:" + server.Port;
            EngineLoop.Create<Login>("_Login");
            // The form gets one frame before any text is typed into it.
            EngineLoop.Frame();
            // The three texts go to the server address, the name and the password, in that order.
            EngineLoop.EnterText(address);
            EngineLoop.EnterText("Ann");
            EngineLoop.EnterText("secret");
            EngineLoop.Click(Login.RememberMe);
            EngineLoop.Click(Login.SignIn);
            // Answer only sends the profile when the password hash matches, so reaching the lobby
            // shows the hash of "secret" was sent.
            Assert.True(Run(() => SceneLoader.getScene() == "_Lobby"));
            // The hash that was sent is kept, not the password.
            Assert.Equal(address, PlayerPrefs.GetString("rememberedServer", null));
            Assert.Equal("Ann", PlayerPrefs.GetString("rememberedUser", null));
            Assert.Equal(LoginMessage.hashPassword("secret"), PlayerPrefs.GetString("rememberedPasswordHash", null));

            // The game starts again on that server: it signs in with no form filled.
            EngineLoop.Reset();
            // A new Login whose server is the remembered address acts as a restart on that server.
            EngineLoop.Create<Login>("_Login").server = address;
            Assert.True(Run(() => SceneLoader.getScene() == "_Lobby" && App.MyProfile.ProfileInfo != null));
            // Two FirstConnects in all: the one from the form and the automatic one made from the
            // kept name and hash.
            Assert.Equal(2, server.Requests.Count(r => r.Contains("\"msg\":\"FirstConnect\"")));

            // On another server nothing is offered.
            EngineLoop.Reset();
            // A different address than the remembered one, so the kept login must not be used.
            EngineLoop.Create<Login>("_Login").server = "127.0.0.1:1";
            // Three frames give an automatic sign-in the chance to start; it must not connect.
            EngineLoop.Run(3);
            Assert.Equal("_Login", SceneLoader.getScene());
            Assert.False(App.Communicator.IsConnected);
        }

        [Fact]
        public void TestRunsTheNoAutologinArgumentAndTheVariableTurnItOff()
        {
            // "-cbtest-battle" and "-no-autologin" each mark an automated run, while "-cb" with an
            // empty second value does not.
            Assert.True(AutoLogin.IsAutomatedRun(new[] { "game", "-cbtest-battle" }, null));
            Assert.True(AutoLogin.IsAutomatedRun(new[] { "game", "-no-autologin" }, null));
            Assert.False(AutoLogin.IsAutomatedRun(new[] { "game", "-cb" }, ""));

            using var server = new LoopbackServer(Greeting, Answer);
            string address = "127.0.0.1:" + server.Port;
            // The same login the first test kept, saved directly without a sign-in.
            new PlayerPrefsLoginStore().Save(new RememberedLogin(address, "Ann", LoginMessage.hashPassword("secret")));
            // With the disable variable set, even a kept login that matches this server must not
            // connect. Dispose clears the variable again.
            Environment.SetEnvironmentVariable(AutoLogin.DisableVariable, "1");
            EngineLoop.Create<Login>("_Login").server = address;
            EngineLoop.Run(3);
            Assert.False(App.Communicator.IsConnected);
            Assert.Equal("_Login", SceneLoader.getScene());
        }
    }
}
