/*
 * Lists the two player colours, WHITE and BLACK.
 */
namespace CallersBane.Gameplay
{
    public enum PlayerColor
    {
        WHITE, BLACK
    }
}
