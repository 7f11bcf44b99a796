/*
 * Extension method that returns true only for PRE_ATTACK, ATTACK and POST_ATTACK.
 */
namespace CallersBane.Gameplay
{
    public static class Phases
    {
        public static bool IsCombat(this Phase p)
        {
            return p == Phase.PRE_ATTACK || p == Phase.ATTACK || p == Phase.POST_ATTACK;
        }
    }
}
