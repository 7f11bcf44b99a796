using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// The campaign map's hex grid, measured in units of the tile image,
    /// where one unit is 186 of its pixels.
    /// </summary>
    public static class HexGeometry
    {
        /// <summary>
        /// Every pixel measure below is this many units: 186 pixels make one unit, so 227 pixels is
        /// about 1.2204.
        /// </summary>
        const float Pixel = 1f / 186f;

        /// <summary>The tile image's width, x ≈ 0–1.2204.</summary>
        public const float ImageWidth = 227f / 186f;
        /// <summary>The tile image's height, y ≈ 0–1.5645.</summary>
        public const float ImageHeight = 291f / 186f;
        /// <summary>The vertical step from one row to the next.</summary>
        public const float RowStep = 71f / 186f;

        // The walkable top face's half extents.
        public const float FaceHalfWidth = 0.5f;
        public const float FaceHalfHeight = 0.25537634f;
        /// <summary>
        /// Equals FaceHalfHeight over ImageWidth rather than over the face's width, so it is kept
        /// as its own number.
        /// </summary>
        public const float Squash = 0.4423248f;  // the face's height over its width

        static readonly Vector2 FaceOffset = new Vector2(113f / 186f, 195.5f / 186f);

        public static Vector2 Origin(HexCell cell)
        {
            // Odd rows shift half a unit right; with RowStep at 71/186, row 3 starts at y ≈ 1.1452
            // and overlaps the image of row 2.
            return new Vector2(cell.Col + (cell.Row % 2 == 1 ? 0.5f : 0), cell.Row * RowStep);
        }

        public static Vector2 FaceCentre(HexCell cell)
        {
            return Origin(cell) + FaceOffset;
        }

        public static Rect Image(HexCell cell)
        {
            Vector2 o = Origin(cell);
            return new Rect(o.x, o.y, ImageWidth, ImageHeight);
        }

        /// <summary>True inside the tile's drawn face — an ellipse.</summary>
        public static bool OnFace(HexCell cell, Vector2 point)
        {
            // Divides by each half extent so the ellipse becomes the unit circle; a point exactly
            // on the rim counts as on the face.
            Vector2 local = point - FaceCentre(cell);
            float x = local.x / FaceHalfWidth;
            float y = local.y / FaceHalfHeight;
            return x * x + y * y <= 1f;
        }

        /// <summary>The six cells around this one, in the grid's offset
        /// coordinates (odd rows are shifted half a cell right).</summary>
        public static HexCell[] Neighbours(HexCell cell)
        {
            // On an even row the diagonal neighbours sit at Col-1 and Col; on an odd row they sit
            // at Col and Col+1.
            int corner = cell.Row % 2 == 1 ? 0 : -1;
            return new[]
            {
                new HexCell(cell.Col - 1, cell.Row),
                new HexCell(cell.Col + 1, cell.Row),
                new HexCell(cell.Col + corner, cell.Row - 1),
                new HexCell(cell.Col + corner + 1, cell.Row - 1),
                new HexCell(cell.Col + corner, cell.Row + 1),
                new HexCell(cell.Col + corner + 1, cell.Row + 1)
            };
        }

        /// <summary>Every cell a straight line from one centre to another
        /// crosses, in cube coordinates: the cells it runs through, in order,
        /// starting and ending at the two given ones. A small nudge keeps the
        /// lerp's rounding off the boundaries.</summary>
        public static HexCell[] Line(HexCell from, HexCell to)
        {
            Vector3 start = Cube(from), end = Cube(to);
            // The hex distance is the largest cube-axis difference, so each step moves into one
            // adjacent cell and the array has that many steps plus one.
            int steps = Mathf.RoundToInt(Mathf.Max(
                Mathf.Abs(start.x - end.x), Mathf.Abs(start.y - end.y), Mathf.Abs(start.z - end.z)));
            var line = new HexCell[steps + 1];
            // The nudge's components add to zero, so the lerped points stay on the x + y + z = 0
            // plane while no longer sitting exactly halfway between two cells.
            var nudge = new Vector3(1e-4f, 2e-4f, -3e-4f);
            for (int step = 0; step <= steps; step++)
                line[step] = Offset(Round(Vector3.Lerp(
                    start + nudge, end + nudge, steps == 0 ? 0 : (float)step / steps)));
            return line;
        }

        public static int Distance(HexCell a, HexCell b)
        {
            Vector3 delta = Cube(a) - Cube(b);
            return Mathf.RoundToInt(Mathf.Max(
                Mathf.Abs(delta.x), Mathf.Abs(delta.y), Mathf.Abs(delta.z)));
        }

        static Vector3 Cube(HexCell cell)
        {
            // Cube coordinates: x + y + z = 0.
            float x = cell.Col - (cell.Row - (cell.Row & 1)) / 2;
            return new Vector3(x, cell.Row, -x - cell.Row);
        }

        static HexCell Offset(Vector3 cube)
        {
            // The values come from Round and are already whole, so the cast only turns them into
            // ints.
            int x = (int)cube.x;
            int y = (int)cube.y;

            return new HexCell(x + (y - (y & 1)) / 2, y);
        }

        static Vector3 Round(Vector3 cube)
        {
            float x = Mathf.Round(cube.x);
            float y = Mathf.Round(cube.y);
            float z = Mathf.Round(cube.z);

            float dx = Mathf.Abs(x - cube.x);
            float dy = Mathf.Abs(y - cube.y);
            float dz = Mathf.Abs(z - cube.z);

            // Recomputes whichever axis rounded farthest from its value, so the three still add to
            // zero; for (0.4, 0.4, -0.8) it gives (0, 1, -1).
            if (dx > dy && dx > dz)
                x = -y - z;
            else if (dy > dz)
                y = -x - z;

            return new Vector3(x, y, -x - y);
        }
    }
}
