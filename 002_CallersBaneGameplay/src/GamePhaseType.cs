/*
 * Lists four game phase types in order: Init, PreMain, Main, End.
 */
namespace CallersBane.Gameplay
{
    public enum GamePhaseType
    {
        Init, PreMain, Main, End
    }
}
