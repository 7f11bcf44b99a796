/*
 * TILE, SEQUENTIAL and UNDEFINED are tile targets; every other area is not.
 */
namespace CallersBane.Gameplay {
public static class TargetAreas {
    public static bool IsTileTarget(this TargetArea a) => a == TargetArea.TILE || a == TargetArea.SEQUENTIAL || a == TargetArea.UNDEFINED;
}
}
