/*
 * Builds sets of board tiles around a tile: the tile plus its neighbours, or a pattern of up to
 * four tiles on the same board or, with the column mirrored, on the opponent's board.
 */
namespace CallersBane.Gameplay {
public static class AreaUtil {
    /// <summary>
    /// Includes the source tile itself together with every tile that Adjacent returns.
    /// </summary>
    public static TileSet Radius7(Tile src)
    {
        var area = new TileSet { src };
        area.AddAll(src.Adjacent());
        return area;
    }

    public static TileSet Radius4(Tile src) => Radius4Internal(src.Position.Row, src.Position.Column, src.Board);

    public static TileSet Radius4AttackFrom(Tile src, Board opponentBoard)
    {
        if (opponentBoard == null)
            throw new System.NotSupportedException("opponentBoard must not be null.");

        int invertedCol = 2 - src.Position.Column; // 0 => 2, 1 => 1, 2 => 0
        // The row is kept, so the area is taken from the opponent's board at the mirrored column.
        return Radius4Internal(src.Position.Row, invertedCol, opponentBoard);
    }

    private static TileSet Radius4Internal(int row, int col, Board board)
    {
        var area = new TileSet();
        area.Add(board.TileFor(row, col));

        // The sideways neighbour depends on row parity. Row 2, column 0 gives column 1. Row 1,
        // column 0 gives column -1, which the IsValid check then drops.
        int otherCol = row % 2 == 0 ? col + 1 : col - 1;
        if (Position.IsValid(row, otherCol))
            area.Add(board.TileFor(row, otherCol));
        if (Position.IsValid(row - 1, col))
            area.Add(board.TileFor(row - 1, col));
        if (Position.IsValid(row + 1, col))
            area.Add(board.TileFor(row + 1, col));
        return area;
    }
}
}
