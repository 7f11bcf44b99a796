/*
 * Idol lookups: a random idol with positive HP, the friendly or opposing idol in a unit's row, and
 * the idol with a given idol's color and position in a given game.
 */
using System.Linq;

namespace CallersBane.Gameplay {
public static class IdolUtil {
    /// <summary>
    /// Returns null when every idol has HP of 0 or below.
    /// </summary>
    public static Idol GetRandomLivingIdolFor(Player player)
    {
        System.Collections.Generic.List<Idol> idols = player.Board.Idols.Where(i => i.Hp > 0).ToList();
        return idols.Count != 0 ? idols[RandomUtil.Rnd(idols.Count)] : null;
    }

    public static Idol GetFriendlyIdolFor(Unit unit)
    {
        // The tile's row is used directly as the idol index.
        return unit.Player().Board.Idols[unit.Tile().Position.Row];
    }

    public static Idol GetOpposingIdolFor(Unit unit)
    {
        return GameUtil.OpponentFor(unit).Board.Idols[unit.Tile().Position.Row];
    }

    public static Idol GetIdol(Game game, Idol idol)
    {
        return game.PlayerFor(idol.Color).Board.Idols[idol.Position];
    }
}
}
