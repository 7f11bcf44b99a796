/*
 * Lists NONE plus five phases from MAIN_BEGIN through attack steps to MAIN_END.
 */
namespace CallersBane.Gameplay
{
    public enum Phase
    {
        NONE, MAIN_BEGIN, PRE_ATTACK, ATTACK, POST_ATTACK, MAIN_END
    }
}
