/*
 * Lists target areas: tile, board, radii 3, 4, 7, and row variants.
 */
namespace CallersBane.Gameplay
{
    public enum TargetArea
    {
        UNDEFINED, SEQUENTIAL, FORWARD, TILE, BOARD, RADIUS_3, RADIUS_4, RADIUS_7, ROW_SIDE, ROW_SIDE_IDOLS, ROW_FULL_IDOLS, ROW_FULL
    }
}
