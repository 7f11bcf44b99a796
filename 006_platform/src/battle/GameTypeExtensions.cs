/*
 * Classifies platform game types and converts them to and from the gameplay core's GameType by
 * matching enum names.
 */
#pragma warning disable
using System;
using CallersBane.Gameplay;
using GameType = battle.Game.GameType;

namespace battle;

public static class GameTypeExtensions
{
    public static bool IsSingleplayer(this GameType self)
    {
        return !self.IsMultiplayer();
    }

    public static bool IsMultiplayer(this GameType self)
    {
        // Depends only on the name prefix, so SP_ types and OTHER are singleplayer.
        return self.ToString().StartsWith("MP_", StringComparison.Ordinal);
    }

    public static bool IsTestingGrounds(this GameType self)
    {
        return self == GameType.MP_QUICKMATCH;
    }

    public static bool IsTowerLike(this GameType self)
    {
        return self == GameType.SP_TOWERMATCH || self == GameType.SP_TUTORIAL;
    }

    public static CallersBane.Gameplay.Game.GameType ToGameplay(this GameType self)
    {
        // Enum.Parse throws ArgumentException if the core enum has no member with this name.
        return (CallersBane.Gameplay.Game.GameType)Enum.Parse(typeof(CallersBane.Gameplay.Game.GameType), self.ToString());
    }

    public static GameType FromGameplay(CallersBane.Gameplay.Game.GameType type)
    {
        return (GameType)Enum.Parse(typeof(GameType), type.ToString());
    }
}
