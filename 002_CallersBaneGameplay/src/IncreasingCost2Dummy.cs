namespace CallersBane.Gameplay
{
    public class IncreasingCost2Dummy : Rule
    {
        /// <summary>
        /// Each cast makes the player's later casts of the card type cost 2 more.
        /// </summary>
        public static void Increase(Card card, Player player)
        {
            player.Costs().Modify(card.Type, 2);
        }
    }
}
