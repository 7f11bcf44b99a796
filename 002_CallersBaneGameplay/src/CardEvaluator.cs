/*
 * Finds where a card scores best by playing it on a cloned game for each candidate target and
 * scoring the clone with the ScoreEvaluator. The public method asks the card's selectable-tile
 * rule for targets; the private one tries them and returns null when no play succeeds.
 */
namespace CallersBane.Gameplay
{
    public class CardEvaluator
    {
        private readonly ScoreEvaluator scoreEvaluator;

        public CardEvaluator(ScoreEvaluator scoreEvaluator)
        {
            this.scoreEvaluator = scoreEvaluator;
        }

        public CardEval GetBestCardEval(Card card, Game game, PlayerColor scoreColor)
        {
            SelectableTiles selectableTile = RuleFactory.CreateSelectableTileRuleFor(game, card).GetSelectableTiles();

            TileSet tiles1 = selectableTile.Tiles1();
            // Units never get a second target set.
            TileSet tiles2 = card.IsUnit() ? null : selectableTile.Tiles2();
            return GetBestCardEval(card, game, scoreColor, tiles1, tiles2);
        }

        private CardEval GetBestCardEval(Card card, Game game, PlayerColor scoreColor, TileSet tiles1, TileSet tiles2)
        {
            // The card needs a second target but none is selectable.
            if (tiles2 != null && tiles2.IsEmpty())
            {
                return null;
            }

            if (tiles1 == null)
            {
                // spells with no target
                var playCard = new PlayCard(card, null, null);
                Game trial = game.CloneForAi();
                if (!playCard.Handle(trial))
                {
                    return null;
                }

                // OcillateOverwriteGame changes the game it is given, which is why each trial runs
                // on its own clone.
                double score = scoreEvaluator.OcillateOverwriteGame(trial, scoreColor);
                return new CardEval(card, score, null, null);
            }

            double best = int.MinValue;
            Tile bestTile1 = null;
            Tile bestTile2 = null;
            foreach (Tile t in tiles1)
            {
                // Only one second tile is tried per first tile, whichever Choice returns.
                Tile t2 = tiles2 == null ? null : tiles2.Choice();
                var playCard = new PlayCard(card, t, t2);
                Game trial = game.CloneForAi();
                if (!playCard.Handle(trial))
                {
                    continue;
                }

                double score = scoreEvaluator.OcillateOverwriteGame(trial, scoreColor);
                // Strict comparison keeps the first tile on ties.
                if (score > best)
                {
                    best = score;
                    bestTile1 = t;
                    bestTile2 = t2;
                }
            }

            if (bestTile1 == null)
            {
                return null;
            }

            return new CardEval(card, best, bestTile1, bestTile2);
        }
    }
}
