/*
 * Extension checks on Game.GameType. A type counts as multiplayer when its enum name starts with
 * "MP_" (compared ordinally), and every other type counts as singleplayer; the remaining two
 * checks match fixed members.
 */
using System;

namespace CallersBane.Gameplay;

public static class GameTypes
{
    public static bool IsMultiplayer(this Game.GameType t) => t.ToString().StartsWith("MP_", StringComparison.Ordinal);

    public static bool IsSingleplayer(this Game.GameType t) => !t.IsMultiplayer();

    public static bool IsTestingGrounds(this Game.GameType t) => t == Game.GameType.MP_QUICKMATCH;

    public static bool IsTowerLike(this Game.GameType t) =>
        t == Game.GameType.SP_TOWERMATCH || t == Game.GameType.SP_TUTORIAL;
}
