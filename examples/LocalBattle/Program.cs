// The engine's part for the local battle scene, and no more: it makes LocalBattle, sets the fields that the arguments
// give as a scene's inspector would (every other field keeps the component's default) and runs frames. Usage:
//   dotnet run --project examples/LocalBattle -- [WHITE [BLACK [GAME_ID]]]
// A seat is `random` (the random policy) or an AI level EASY|MEDIUM|HARD (the server AI on that seat); without
// arguments both seats play the random policy in the component's default game. It prints what the scene logs and, once
// the battle is finished and the board idle, the winner and the turn, and ends with 0; a wrong argument gives the usage
// and 2.
using System;
using System.Threading;
using CallersBane.Gameplay;
using CallersBane.Gameplay.UnityView;
using UnityEngine;

LocalBattle battle = EngineLoop.Create<LocalBattle>();
string[] levels = { "EASY", "MEDIUM", "HARD" };
bool Seat(int i, ref LocalBattle.SeatControl seat, ref AiDifficulty ai)
{
    if (args.Length <= i) return true;
    if (args[i] == "random") seat = LocalBattle.SeatControl.RandomPolicy;
    else if (Array.IndexOf(levels, args[i]) < 0) return false;
    else { seat = LocalBattle.SeatControl.ServerAi; ai = Enum.Parse<AiDifficulty>(args[i]); }
    return true;
}
if (args.Length > 3 || !Seat(0, ref battle.whiteSeat, ref battle.whiteAi) || !Seat(1, ref battle.blackSeat, ref battle.blackAi)
    || (args.Length == 3 && !long.TryParse(args[2], out battle.gameId)))
{
    Console.Error.WriteLine("usage: [WHITE [BLACK [GAME_ID]]], a seat being random or EASY|MEDIUM|HARD");
    return 2;
}

// Each frame moves the engine's clock on by a tenth of a second, and frames follow each other about a millisecond apart:
// the board's animations play some 100 times faster than real time, and the battle thread gets the processor between
// frames (a loop that never yields starves it).
while (!(battle.IsFinished && !battle.IsAnimating))
{
    EngineLoop.Frame(0.1f);
    Thread.Sleep(1);
}
Console.WriteLine(battle.Game.Winner.Color + " wins on turn " + battle.Game.Turn);
return 0;
