/*
 * Action that sacrifices a card, either for a resource or for cards. The private constructor
 * limits creation to the two factories; ForResource converts the resource with ToSacrifice.
 * Handling passes only the card id and sacrifice type to the game. ToString writes "sac id name"
 * using JavaName.
 */
namespace CallersBane.Gameplay
{
    public sealed class SacrificeCard : BattleAction
    {
        public readonly long CardId;
        public readonly SacrificeType Resource;
        private readonly Card theCard;

        private SacrificeCard(Card card, SacrificeType resource)
        {
            CardId = card.Id;
            Resource = resource;
            theCard = card;
        }

        public static SacrificeCard ForResource(Card card, ResourceType resource)
        {
            return new SacrificeCard(card, resource.ToSacrifice());
        }
        
        public static SacrificeCard ForCards(Card card)
        {
            return new SacrificeCard(card, SacrificeType.CARDS);
        }

        protected override void DoHandle()
        {
            Game.Sacrifice(CardId, Resource);
        }

        public override string ToString()
        {
            return "sac " + CardId + " " + Resource.JavaName();
        }
    }
}
