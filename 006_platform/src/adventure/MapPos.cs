/*
 * A Pos with a tile id; Equals and hashing still compare only x and y.
 */
namespace adventure {

public class MapPos : Pos {
  public readonly int tileId;

  public MapPos(Pos pos, int tileId) : this(pos.x, pos.y, tileId) {
  }

  public MapPos(int x, int y, int tileId) : base(x, y) {
    this.tileId = tileId;
  }
}
}
