/*
 * Runs an ordered chain of AI modules for one turn, then ends the turn unless told not to. Each
 * module is polled for batches of actions until it returns none, declines to iterate, or the game
 * ends. The time spent on modules accumulates across every Execute call.
 */
using System.Collections.Generic;
using CallersBane.Gameplay;

namespace CallersBane.Gameplay;

public class AiModules
{
    private readonly List<Ai> modules = [];
    private bool endTurn;
    private long totalMs;
    public bool IsDevAi;

    public AiModules() : this(endTurn: true)
    {
    }

    public AiModules(bool endTurn)
    {
        this.endTurn = endTurn;
    }

    public AiModules Add(Ai ai)
    {
        modules.Add(ai);
        return this;
    }

    public AiModules SetEndTurn(bool endTurn)
    {
        this.endTurn = endTurn;
        return this;
    }

    public long TotalMs()
    {
        return totalMs;
    }

    internal IReadOnlyList<Ai> Modules => modules;

    public void Execute(Game game)
    {
        long start = AiLog.CurrentTimeMillis();
        foreach (Ai module in modules)
        {
            ExecuteModule(game, module);
            if (game.IsGameOver)
            {
                break;
            }
        }

        // Only module time is added; the end-of-turn handling below is not counted.
        totalMs += AiLog.CurrentTimeMillis() - start;
        if (endTurn)
        {
            EndPhase.NewMain()
                .Handle(game);
        }
    }

    private void ExecuteModule(Game game, Ai ai)
    {
        // Caps each module at 30 batches, so a module whose ShouldIterate is always true still
        // stops.
        int safety = 0;
        while (safety < 30)
        {
            List<BattleAction> actions = ai.GetActions(game);
            if (actions.Count == 0)
            {
                return;
            }

            foreach (BattleAction action in actions)
            {
                // The rest of a batch is dropped when its card has left the active hand or when an
                // action's Handle returns false.
                if (action is PlayCard playCard && !game.ActivePlayer.Hand.Contains(playCard.TheCard))
                {
                    break;
                }

                if (!action.Handle(game))
                {
                    break;
                }
            }

            if (!ai.ShouldIterate() || game.IsGameOver)
            {
                break;
            }

            safety++;
        }
    }
}
