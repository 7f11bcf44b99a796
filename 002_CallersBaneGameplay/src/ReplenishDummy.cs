/*
 * Gives the player special resource equal to this card's total cost as that player's Costs()
 * reports it.
 */
namespace CallersBane.Gameplay
{
    public class ReplenishDummy : Rule
    {
        public static void Replenish(Card card, Player player)
        {
            int total = player.Costs().Get(card).Total();
            player.Available.Inc(ResourceType.SPECIAL, total);
        }
    }
}
