/*
 * Scores the hand size times the modifier, but only when the total available resources are at
 * least the hand size; otherwise it returns 0.
 */
using CallersBane.Gameplay;

namespace CallersBane.Gameplay;

public class SearchHandFitness(double modifier) : Fitness
{
    private readonly double modifier = modifier;

    public override double Evaluate(AiGameState gs)
    {
        double handSize = gs.Player.Hand.Size();
        if (gs.Player.Available.Total() < handSize)
        {
            return 0.0;
        }

        return modifier * handSize;
    }
}
