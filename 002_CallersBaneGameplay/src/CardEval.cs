/*
 * Result of trying one card: its best score and the target tiles that produced it, either of which
 * may be null; NewPlayCard builds a fresh PlayCard from them on each call.
 */
using CallersBane.Gameplay;

namespace CallersBane.Gameplay
{
    public class CardEval
    {
        public readonly Card Card;
        public readonly double Score;
        public readonly Tile Tile1;
        public readonly Tile Tile2;

        public CardEval(Card card, double score, Tile tile1, Tile tile2)
        {
            Card = card;
            Score = score;
            Tile1 = tile1;
            Tile2 = tile2;
        }

        public PlayCard NewPlayCard()
        {
            return new PlayCard(Card, Tile1, Tile2);
        }
    }
}
