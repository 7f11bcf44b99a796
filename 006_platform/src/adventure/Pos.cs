/*
 * Integer grid coordinates with six neighbours per cell, picked by row parity as in an offset-row
 * hex grid. Equality and hashing use only x and y. GetWithin walks outward from a start cell
 * through GetAdjacent, breadth first.
 */
using System.Collections.Generic;
using java.util;

namespace adventure {

public class Pos : IJavaHashCode {

  /// <summary>
  /// The dx/dy pairs in matching columns give the six neighbour offsets. Even rows lean left (x-1
  /// on rows y±1) and odd rows lean right (x+1 on rows y±1).
  /// </summary>
  private static readonly int[] evenDx = new int[] { 1, 0, -1, -1, -1, 0 };
  private static readonly int[] evenDy = new int[] { 0, 1, 1, 0, -1, -1 };
  private static readonly int[] oddDx = new int[] { 1, 1, 0, -1, 0, 1 };
  private static readonly int[] oddDy = new int[] { 0, 1, 1, 0, -1, -1 };

  public readonly int x;
  public readonly int y;
  [platform.message.SkipInMessage]
  private int _tmpDepth = 0;

  public Pos(int x, int y) {
    this.x = x;
    this.y = y;
  }

  public override bool Equals(object obj) {
    if (!(obj is Pos)) {
      return false;
    }
    Pos pos = (Pos)obj;
    return this.x == pos.x && this.y == pos.y;
  }

  public override int GetHashCode() {
    return JavaHashCode();
  }

  public int JavaHashCode() {
    // For example, (1,2) hashes to (7*71+1)*71+2 = 35360.
    int hash = 7;
    hash = 71 * hash + this.x;
    hash = 71 * hash + this.y;
    return hash;
  }


  public static bool IsAdjacent(int x, int y, Pos target) {
    int dx = target.x - x;
    int dy = target.y - y;

    // A negative odd y gives -1 here, so it still takes the odd tables. Example: from (2,3), the
    // target (3,4) is adjacent, but from (2,2) the target (3,3) is not.
    int[] adjDx = y % 2 == 0 ? evenDx : oddDx;
    int[] adjDy = y % 2 == 0 ? evenDy : oddDy;
    for (int i = 0; i < adjDx.Length; i++) {
      if (adjDx[i] == dx && adjDy[i] == dy) {
        return true;
      }
    }
    return false;
  }

  public static List<Pos> GetAdjacent(Pos pos) {
    List<Pos> poses = new List<Pos>();

    int[] adjDx = pos.y % 2 == 0 ? evenDx : oddDx;
    int[] adjDy = pos.y % 2 == 0 ? evenDy : oddDy;
    for (int i = 0; i < adjDx.Length; i++) {
      poses.Add(new Pos(pos.x + adjDx[i], pos.y + adjDy[i]));
    }
    return poses;
  }

  public static ICollection<Pos> GetWithin(Pos start, int toDepth) {
    JavaHashSet<Pos> out_ = new JavaHashSet<Pos>();
    List<Pos> posQ = new List<Pos> { start };
    // This writes to the caller's start object. Depths travel on each queued Pos instance.
    start._tmpDepth = 0;

    while (posQ.Count != 0) {
      Pos current = posQ[0];
      posQ.RemoveAt(0);
      // The queue is first-in first-out, so the first time a cell is added to the set is at its
      // shortest depth. Cells already in the set are not expanded again.
      if (out_.Add(current) && current._tmpDepth < toDepth) {
        foreach (Pos p in GetAdjacent(current)) {
          p._tmpDepth = current._tmpDepth + 1;
          posQ.Add(p);
        }
      }
    }
    return out_;
  }
}
}
