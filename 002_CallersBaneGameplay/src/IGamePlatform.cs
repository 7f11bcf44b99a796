/*
 * Declares two outward interfaces: a clock returning the current time in milliseconds, and a
 * platform receiving game lifecycle notifications for spectating, start, state and resource setup,
 * turn begin and end, played, drawn and sacrificed cards, mulligans, unit creation, effect batches
 * and the game's end with rewards.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public interface IGameClock
    {
        long CurrentTimeMillis();
    }

    public interface IGamePlatform
    {
        void CreateSpectate(Game game);
        void GameStart(Game game);
        void InitGameState(Game game);
        void InitActiveResources(Game game);
        void BeginTurn(Game game, long nowMillis);
        void EndTurn(Game game, long timePassed);
        void CardPlayed(Game game, Card card);
        void ActivateAbility(Game game, AbilityRule ability);
        void SacrificeFor(Game game, Card card, SacrificeType sacrificeType);
        void CardDrawn(Game game, Player player, Card card);
        void Mulligan(Game game, Player player);
        void CreateUnit(Game game, Unit unit);
        void ProduceEffects(Game game, List<Effect> effects);
        void SpectatePost(Game game, List<Effect> effects);
        void EndGame(Game game, Rewards rewards, bool sendEffects);
    }
}
