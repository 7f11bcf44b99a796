/*
 * Enumerates AI difficulty levels, from NONE through TUTORIAL up to MASTER.
 */
namespace CallersBane.Gameplay
{
    public enum AiDifficulty
    {
        NONE, TUTORIAL, EASY, MEDIUM, HARD, MASTER,
    }
}
