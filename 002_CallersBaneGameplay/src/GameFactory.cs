/*
 * Builds a Game from a GameSetupPipe, starts it and returns it. The two debug overloads feed into
 * that path: the card-list form wraps each list in a Deck, and the Deck form packs everything into
 * a pipe with game type OTHER.
 */
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay;

/// <summary>
/// Builds and starts games from setup parameters.
/// </summary>
public static class GameFactory
{
    public static Game CreateGame(GameSetupPipe setup, Game.GameType gameType, long gameId)
    {
        var game = new Game(setup, gameType, gameId);
        // Start runs before the game is returned, so callers always receive a started game.
        game.Start();
        return game;
    }

    /// <summary>
    /// The seed argument is passed on as the game id; with the default it is 0.
    /// </summary>
    public static Game CreateDebugGame(CardDatabase cards, int profile1, int profile2,
        Deck deck1, Deck deck2, long seed = 0, string code = null, ISetupServices services = null) =>
        CreateGame(new GameSetupPipe(cards, profile1, profile2, deck1, deck2, code, services), Game.GameType.OTHER, seed);

    public static Game CreateDebugGame(CardDatabase cards, int profile1, int profile2,
        IEnumerable<Card> deck1, IEnumerable<Card> deck2, long seed = 0, string code = null) =>
        CreateDebugGame(cards, profile1, profile2, new Deck(deck1), new Deck(deck2), seed, code);
}
