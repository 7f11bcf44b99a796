/*
 * Lists attack kinds: melee, melee counter, ranged, ballistic, and UNDEFINED.
 */
namespace CallersBane.Gameplay
{
    public enum AttackType
    {
        MELEE, MELEE_COUNTER, RANGED, BALLISTIC, UNDEFINED
    }
}
