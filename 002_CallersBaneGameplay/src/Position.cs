/*
 * Models the fixed 5-row by 3-column board. A static constructor makes one shared instance per
 * cell, and each instance then precomputes its neighbours and an adjacency lookup. Positions come
 * only from Get, RowOf, All or Parse, so equal coordinates always yield the same object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CallersBane;

namespace CallersBane.Gameplay {
  public sealed class Position : IComparable<Position> {
    
    public const int Columns = 3;
    public const int Rows = 5;
    public const int MaxPositions = 15;

    /// <summary>
    /// Indexed by Position.Index; an entry is true when that position neighbours this one.
    /// </summary>
    private readonly bool[] adjacentLookup = new bool[MaxPositions];
    
    private static readonly Position[] all;
    private static readonly Position[][] rows;
    
    static Position() {
      all = new Position[MaxPositions];
      for (int c = 0; c < Columns; c++) {
        for (int r = 0; r < Rows; r++) {
          all[GetIndex(r, c)] = new Position(r, c);
        }
      }
      // Build runs as a second pass because Vertical and Horizontal fetch neighbours through Get,
      // which needs every entry of all to exist first.
      foreach (Position p in all) {
        p.Build();
      }
      rows = new Position[Rows][];
      for (int r = 0; r < Rows; r++) {
        rows[r] = new Position[Columns];
        for (int c = 0; c < Columns; c++) {
          rows[r][c] = Get(r, c);
        }
      }
    }

    public readonly int Row;
    public readonly int Column;
    public readonly int Index;

    public IReadOnlyList<Position> Above { get; private set; }
    public IReadOnlyList<Position> Below { get; private set; }
    public IReadOnlyList<Position> Front { get; private set; }
    public IReadOnlyList<Position> Back { get; private set; }
    public IReadOnlyList<Position> Adjacent { get; private set; }
    public IReadOnlyList<Position> AllBehind { get; private set; }
    public IReadOnlyList<Position> AllInFront { get; private set; }
    
    private Position(int row, int column) {
      if (!IsValid(row, column)) {
        throw new IndexOutOfRangeException("("+row+","+column+")");
      }
      Row = row;
      Column = column;
      Index = GetIndex(row, column);
    }

    public static IReadOnlyList<Position> All { get { return all; } }

    public static IReadOnlyList<Position> RowOf(int row) { return rows[row];}

    /// <summary>
    /// Indices are column-major: row 2, column 1 gives 2 + 1*5 = 7, and indices run 0 to 14 down
    /// each column.
    /// </summary>
    public static int GetIndex(int row, int column) { return row + column * Rows; }
    public static bool IsValid(int row, int column) { return column >= 0 && column < Columns && row >= 0 && row < Rows; }
    
    public static Position Get(int row, int column) {
      return all[GetIndex(row, column)];
    }

    public static Position Parse(string s) {
      string[] parts = s.Split(',');
      return Get(int.Parse(parts[0]), int.Parse(parts[1]));
    }
    
    public bool IsAdjacentTo(Position p) {
      return adjacentLookup[p.Index];
    }

    private void Build() {
      // Adjacent is assembled in Above, Front, Below, Back order.
      Above = Vertical(this, -1);
      Below = Vertical(this, 1);
      Front = Horizontal(this, -1);
      Back = Horizontal(this, 1);
      List<Position> adjacent = new List<Position>();
      adjacent.AddRange(Above);
      adjacent.AddRange(Front);
      adjacent.AddRange(Below);
      adjacent.AddRange(Back);
      Adjacent = adjacent;
      AllBehind = Horizontal(this, 1).Concat(Horizontal(this, 2)).ToList();
      AllInFront = Horizontal(this, -1).Concat(Horizontal(this, -2)).ToList();
      foreach (Position p in adjacent) {
        adjacentLookup[p.Index] = true;
      }
    }
    
    /// <summary>
    /// Returns up to two cells in row p.Row + dRow: the same column, and one shifted by the row's
    /// parity. From (2,1), dRow -1 gives (1,1) and (1,0); from (1,1) it gives (0,1) and (0,2).
    /// </summary>
    private static List<Position> Vertical(Position p, int dRow) {
      List<Position> result = new List<Position>();
      int r = p.Row + dRow;
      if (IsValid(r, p.Column)) {
        result.Add(Get(r, p.Column));
      }
      int c = p.Column + ((p.Row % 2 == 0) ? -1 : 1);
      if (IsValid(r, c)) {
        result.Add(Get(r, c));
      }
      return result;
    }
    
    private static List<Position> Horizontal(Position p, int dCol) {
      List<Position> result = new List<Position>();
      if (IsValid(p.Row, p.Column + dCol)) {
        result.Add(Get(p.Row, p.Column + dCol));
      }
      return result;
    }

    /// <summary>
    /// The column gap is scaled by 100, which outweighs any row gap (at most 4), so ordering is by
    /// column and then by row. Row 1, column 0 against row 0, column 1 gives -100 + 1 = -99.
    /// </summary>
    public int CompareTo(Position o) {
      return (100 * (this.Column - o.Column)) + (this.Row - o.Row);
    }

    public override string ToString() {
      return Row + "," + Column;
    }

  }
}
