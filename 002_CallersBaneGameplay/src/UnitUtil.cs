/*
 * Routes unit and token creation through one path. Create queues the request while the game's
 * delayed-creation window is open, and otherwise places the unit at once on a random empty
 * candidate tile. CreateToken wraps a token type in a TokenCard first, and KillAndSpawn leaves the
 * spawn to a SeedRule added before the kill.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    /// <summary>
    /// Simplifies unit creation a bit.
    /// </summary>
    public static class UnitUtil {
        public static List<Effect> KillAndSpawn(Unit unit, Card source, CardType cardType) {
            return KillAndSpawn(unit, source, cardType, null);
        }
        
        public static List<Effect> KillAndSpawn(Unit unit, Card source, CardType cardType, IUnitCreated unitCreated) {
            unit.Rules().Add(new SeedRule(unit, cardType, unitCreated)); // cannot eval directly
            return unit.Tile().KillUnit(source);
        }

        public static List<Effect> CreateToken(Game game, CardType tokenType, int owner, Tile tile,
            IUnitCreated unitCreated = null)
        {
            // A null tile creates nothing.
            if (tile == null) return new List<Effect>();
            return CreateToken(game, tokenType, owner, new TileSet(tile), unitCreated);
        }

        public static List<Effect> CreateToken(Game game, CardType tokenType, int owner, TileSet randomCandidates,
            IUnitCreated unitCreated = null)
        {
            return Create(game, new TokenCard(tokenType, owner), randomCandidates, unitCreated);
        }

        public static List<Effect> Create(Game game, Card card, TileSet randomCandidates, IUnitCreated unitCreated) {
            if (game.DelayedUnitCreation.IsActive) {
                game.DelayedUnitCreation.Add(game, card, randomCandidates, unitCreated);
                // The effects come later, when the rules engine drains the queue.
                return new List<Effect>();
            }
            Tile t = randomCandidates.FilterEmpty().Choice();
            // If no candidate is empty, nothing is created and the list stays empty.
            if (t != null) return CreateDirectly(game, card, t, unitCreated);
            return new List<Effect>();
        }

        public static List<Effect> CreateDirectly(Game game, Card card, Tile tile, IUnitCreated unitCreated) {
            return Unit.CreateUnit(game, card, tile, unitCreated);
        }
    }
}
