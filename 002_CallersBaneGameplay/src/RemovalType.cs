/*
 * Distinguishes two removal kinds: DESTROY and REMOVE.
 */
namespace CallersBane.Gameplay
{
    public enum RemovalType
    {
        DESTROY, REMOVE
    }
}
