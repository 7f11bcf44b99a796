/*
 * Names the two sides, P1 and P2, that setups can target.
 */
namespace CallersBane.Gameplay
{
    public enum Target
    {
        P1, P2
    }
}
