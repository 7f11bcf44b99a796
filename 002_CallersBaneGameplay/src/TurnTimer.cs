/*
 * Declares a turn timer reporting seconds left and whether timeout ends turn or game.
 */
namespace CallersBane.Gameplay
{
    public interface TurnTimer
    {
        void ElapseTurn(int usedSeconds);
        int SecondsLeft();
        TimeoutAction GetTimeoutAction();

        public enum TimeoutAction
        {
            TurnOver, GameOver
        }
    }
}
