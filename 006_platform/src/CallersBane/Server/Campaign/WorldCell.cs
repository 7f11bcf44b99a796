/*
 * A column and row on a hex grid of offset rows in which odd rows are shifted half a cell right.
 * Neighbours lists the six adjacent cells, and DistanceTo counts hex steps between cells. Equality
 * and hashing use both coordinates.
 */
using System;

namespace CallersBane.Server.Campaign
{
    public readonly struct WorldCell : IEquatable<WorldCell>
    {
        public WorldCell(int col, int row) => (Col, Row) = (col, row);

        public int Col { get; }
        public int Row { get; }

        public WorldCell[] Neighbours()
        {
            // Even rows reach diagonally to Col-1 and Col, and odd rows reach to Col and Col+1;
            // for example, (2,1) touches (2,0) and (3,0).
            var diag = Row % 2 == 1 ? 0 : -1;
            return new[]
            {
                new WorldCell(Col - 1, Row), new WorldCell(Col + 1, Row),
                new WorldCell(Col + diag, Row - 1), new WorldCell(Col + diag + 1, Row - 1),
                new WorldCell(Col + diag, Row + 1), new WorldCell(Col + diag + 1, Row + 1),
            };
        }

        public int DistanceTo(WorldCell other)
        {
            // Offset coordinates are turned into axial ones, and the distance is the largest of
            // |dq|, |dr| and |dq+dr|. From (0,0) to (1,2), both q values are 0 and dr is -2,
            // giving 2.
            var q1 = Col - (Row - (Row & 1)) / 2;
            var q2 = other.Col - (other.Row - (other.Row & 1)) / 2;
            var dq = q1 - q2;
            var dr = Row - other.Row;
            return Math.Max(Math.Abs(dq), Math.Max(Math.Abs(dr), Math.Abs(dq + dr)));
        }

        public bool Equals(WorldCell other) => Col == other.Col && Row == other.Row;
        public override bool Equals(object obj) => obj is WorldCell w && Equals(w);
        public override int GetHashCode() => (Col * 397) ^ Row;
        public static bool operator ==(WorldCell a, WorldCell b) => a.Equals(b);
        public static bool operator !=(WorldCell a, WorldCell b) => !a.Equals(b);
        public override string ToString() => $"({Col}, {Row})";
    }
}
