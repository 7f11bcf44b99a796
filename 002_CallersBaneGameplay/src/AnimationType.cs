/*
 * Lists animation kinds: a default plus area explosion and freeze.
 */
namespace CallersBane.Gameplay
{
    public enum AnimationType
    {
        DEFAULT,
        AREA_EXPLOSION,
        AREA_FREEZE
    }
}
