using System.Collections.Generic;

//used to represent an AI player.
namespace CallersBane.Gameplay
{
    /// <summary>
    /// Contract for a computer player driven by the game loop.
    /// </summary>
    public interface Ai
    {
        bool ShouldIterate();
        List<BattleAction> GetActions(Game game);
    }
}
