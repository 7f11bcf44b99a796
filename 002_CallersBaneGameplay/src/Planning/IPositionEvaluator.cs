/*
 * Declares a per-side game position scorer and a millisecond time source.
 */
namespace CallersBane.Gameplay.Planning
{
    public interface IPositionEvaluator
    {
        double Evaluate(Game game, PlayerColor side);
    }

    public interface ITimeSource
    {
        long NowMilliseconds { get; }
    }
}
