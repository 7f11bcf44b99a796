using System;

namespace CallersBane.Gameplay.Client
{
    /// <summary>
    /// A position vector in the board's coordinate space.
    /// </summary>
    public struct Vec3 : IEquatable<Vec3>
    {
        public float X;
        public float Y;
        public float Z;

        public Vec3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vec3 operator +(Vec3 a, Vec3 b) =>
            new Vec3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        /// <summary>
        /// Exact float comparison; positions computed along different arithmetic paths may compare
        /// unequal.
        /// </summary>
        public bool Equals(Vec3 o) => X == o.X && Y == o.Y && Z == o.Z;
        public override bool Equals(object o) => o is Vec3 v && Equals(v);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ")";
    }

    /// <summary>
    /// Where a tile, one of its units, an idol or the camera sits in the board's
    /// coordinate space, and how a unit is facing.
    /// </summary>
    public static class BoardLayout
    {
        public const float HexSize = 1.15f;
        /// <summary>The vertical spacing between rows, as a multiple of the hex size.</summary>
        public const float RowStep = 0.84f;
        public const float BoardOriginX = -2.0f;
        public const float CentreGap = 0.7f;
        /// <summary>How far odd rows are pushed away from the centre line, as a multiple of the hex size.</summary>
        public const float OddRowShift = 0.5f;
        public const float TileY = -0.11f;

        public const float TileScale = 0.61985004f;
        public const float UnitY = 0.25f;

        /// <summary>
        /// Offset of a unit model from its tile centre.
        /// </summary>
        public static readonly Vec3 UnitOffsetFromTile = new Vec3(0.15f, 0f, 0.05f);

        public const float IdolOriginX = -2.15f;
        public const float IdolY = 0.26f;
        public const float IdolZ = 4.6f;

        public static readonly Vec3 CameraPosition = new Vec3(9.67f, 11.15f, 0f);
        public static readonly Vec3 CameraEuler = new Vec3(51f, 270f, 0f);
        public const float CameraFieldOfView = 32f;
        public const float CameraNearClip = 8f;
        public const float CameraFarClip = 50f;

        public static readonly Vec3 UnitEuler = new Vec3(51f, 270f, 0f);

        /// <summary>
        /// Board position of a tile (hex cell: <paramref name="left"/> is the player's side
        /// of the centre line). The two sides are mirrored through the centre line.
        /// </summary>
        public static Vec3 TilePosition(bool left, int row, int column)
        {
            float size = HexSize;
            // Rows advance along x: row 2 sits at -2.0 + 2*0.84*1.15 = -0.068.
            float x = BoardOriginX + (row * 1f) * RowStep * size;
            // Both sides start CentreGap from z=0 and grow outward; odd rows shift outward by half
            // a hex. Example: left, row 1, column 2 gives -0.7 - 2.3 - 0.575 = -3.575.
            float z = left
                ? -CentreGap - (column * size) - ((row % 2) * (OddRowShift * size))
                : CentreGap + (column * size) - ((row % 2) * (-OddRowShift * size));
            return new Vec3(x, TileY, z);
        }

        /// <summary>The position a unit is spawned at on its tile.</summary>
        public static Vec3 UnitSpawnPosition(bool left, int row, int column)
        {
            Vec3 tile = TilePosition(left, row, column);
            int direction = left ? -1 : 1;
            // Same result as UnitMoveTarget's offset: -direction is +1 on the left, adding 0.05 to
            // z.
            return new Vec3(tile.X + 0.15f, UnitY, tile.Z + (UnitOffsetFromTile.Z * -direction));
        }

        /// <summary>The position a unit is moved to on a tile, at the given height.</summary>
        public static Vec3 UnitMoveTarget(bool left, int row, int column, float unitY)
        {
            Vec3 tile = TilePosition(left, row, column) + new Vec3(0.15f, 0f, left ? 0.05f : -0.05f);
            return new Vec3(tile.X, unitY, tile.Z);
        }

        /// <summary>
        /// Position of an idol: a side's idols stand in a row along x, beyond that
        /// side's tiles.
        /// </summary>
        public static Vec3 IdolPosition(bool left, int position)
        {
            int direction = left ? 1 : -1;
            // Left idols stand at z -4.6, right idols at +4.6; positions 0..n step along x by one
            // row spacing.
            return new Vec3(IdolOriginX + (position * RowStep * HexSize), IdolY, direction * -IdolZ);
        }

        /// <summary>
        /// Render queue of a row's pieces.
        /// </summary>
        public static int RowRenderQueue(int row) => 90000 + row;
    }
}
