/*
 * Spends all of one resource and returns the amount capped at maxSurge. Example: 5 available with
 * a cap of 3 returns 3 and leaves 0.
 */
using System;

namespace CallersBane.Gameplay {
public static class Surge {
    public static int Of(Player player, ResourceType type, int maxSurge = int.MaxValue)
    {
        int amount = player.Available[type];
        player.Available[type] = 0;
        return Math.Min(maxSurge, amount);
    }
}
}
