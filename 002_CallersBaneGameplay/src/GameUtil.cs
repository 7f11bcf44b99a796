/*
 * Game shortcuts: a tile from a color and position, a player's or unit's opponent, and whether
 * unit b belongs to unit a's opponent.
 */
namespace CallersBane.Gameplay {
public static class GameUtil {
    public static Tile TileFor(Game game, PositionColor pc) => game.PlayerFor(pc.Color).Board.TileFor(pc.Position);
    public static Player OpponentFor(Player p) => p.Game.OpponentOf(p);
    public static Player OpponentFor(Unit unit) => OpponentFor(unit.Player());
    public static bool IsOpponent(Unit a, Unit b) => b.Player() == OpponentFor(a);
}
}
