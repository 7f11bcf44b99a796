// The engine's part for the game client, and no more: it makes the client's start component (Login) and runs frames,
// typing the sign in that the arguments give. PlayerPrefs are kept in <persistentDataPath>/PlayerPrefs.json, as the
// engine keeps them between runs. Usage:
//   dotnet run --project examples/Client -- HOST:PORT NAME PASSWORD [remember] [SWITCHES]   signs in to a running server
//                                                                      ("Remember me" ticked with remember)
//   dotnet run --project examples/Client -- offline [SWITCHES]         starts the offline server and signs in to it
//   dotnet run --project examples/Client -- [SWITCHES]                 types nothing: the client signs in by itself
//                                                                      with the login remembered for its server
// SWITCHES are the client's own, which it reads from the command line (-battlebot, -no-autologin, -update-url URL...).
// It prints what the lobby received and ends with 0 once the client is in the lobby, 1 when the sign in is refused
// (with the server's words) or the lobby is not reached in time. With -battlebot it then clicks the lobby's quick match
// against the AI, lets the client's BattleBot play it, leaves the battle once it is over and ends back in the lobby.
using System;
using System.Threading;
using CallersBane.Client.Expansion.RememberMe;
using CallersBane.Client.Expansion.Updates;
using UnityEngine;

args = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.TakeWhile(args, a => !a.StartsWith("-")));
bool offline = args.Length == 1 && args[0] == "offline", remember = args.Length == 4 && args[3] == "remember";
if (args.Length != 0 && !offline && args.Length != 3 && !remember)
{
    Console.Error.WriteLine("usage: HOST:PORT NAME PASSWORD [remember] | offline | nothing, then the client's switches");
    return 2;
}
PlayerPrefs.FilePath = System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
Login login = EngineLoop.Create<Login>("_Login");
EngineLoop.Frame();
// A release build on the mac or Windows player checks for an update at start: its answer is logged before going on.
Run(() => App.Updates.Updater == null || App.Updates.Updater.Status.State is not (UpdateState.Idle or UpdateState.Checking), 30f);
if (args.Length == 0)
{
    if (AutoLogin.ForThisClient().For(login.server) == null)
    {
        Console.WriteLine("No sign in remembered for " + login.server);
        return 1;
    }
}
else if (offline)
{
    EngineLoop.Click(Login.LocalOffline);
}
else
{
    EngineLoop.EnterText(args[0]);
    EngineLoop.EnterText(args[1]);
    EngineLoop.EnterText(args[2]);
    if (remember) EngineLoop.Click(Login.RememberMe);
    EngineLoop.Click(Login.SignIn);
}

// Frames at about 60 a second of real time, so the server's answers arrive between them.
bool Run(Func<bool> done, float seconds)
{
    for (float waited = 0f; waited < seconds; waited += EngineLoop.FrameTime)
    {
        if (done()) return true;
        EngineLoop.Frame();
        Thread.Sleep(TimeSpan.FromSeconds(EngineLoop.FrameTime));
    }
    return done();
}

bool Lobby() => SceneLoader.getScene() == "_Lobby" && App.MyProfile.ProfileInfo != null;
Run(() => Lobby() || App.Popups.Text != null, 120f);
if (!Lobby())
{
    Console.WriteLine("Not signed in: " + (App.Popups.Text ?? "no answer from the server"));
    return 1;
}
// The lobby's own messages follow the sign in.
Run(() => App.CallersRoad.Model.ServerHasCampaign && App.Tournaments.Model.ServerHasTournaments, 3f);
Console.WriteLine("In the lobby as " + App.MyProfile.ProfileInfo.name + " (" + App.MyProfile.ProfileInfo.adminRole + ")");
Console.WriteLine("Card types: " + System.Linq.Enumerable.Count(CardTypeManager.getInstance().getAll()));
Console.WriteLine("Campaign: " + (App.CallersRoad.Model.ServerHasCampaign ? "offered" : "not offered"));
Console.WriteLine("Tournament: " + (App.Tournaments.Model.ServerHasTournaments ? "offered" : "not offered"));
if (!BattleMode.BotPlays) return 0;

EngineLoop.Click(QuickMatchButton.Label);
if (!Run(() => SceneLoader.getScene() == BattleMode.Scene, 60f))
{
    Console.WriteLine("No battle: " + (App.Popups.Text ?? "no answer from the server"));
    return 1;
}
Console.WriteLine("In a quick match against the AI; the bot plays it");
EngineLoop.Click("Leave");
bool back = Run(() => SceneLoader.getScene() == "_Lobby", 3600f);
Console.WriteLine(back ? "The battle is over; back in the lobby" : "The battle did not end in time");
return back ? 0 : 1;
