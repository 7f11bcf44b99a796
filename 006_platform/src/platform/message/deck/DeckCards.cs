using System.Collections.Generic;
using platform.model.entity.card;
using platform.model.entity.deck;

namespace platform.message.deck
{
    /// <summary>
    /// Request and reply: the client names a deck of his, and the reply carries its scrolls, the
    /// resources they use, the deck's metadata and whether it follows the deck rules.
    /// </summary>
    public class DeckCards : ReceivableMessage
    {
        public string deck;
        private string metadata;
        private List<Card> cards;
        private ICollection<CallersBane.Gameplay.ResourceType> resources;
        private bool valid;

        public DeckCards()
        {
        }

        public DeckCards(string deck, string metadata, List<Card> cards, ICollection<CallersBane.Gameplay.ResourceType> resources, bool valid)
        {
            this.deck = deck;
            this.metadata = metadata;
            this.cards = cards;
            this.resources = resources;
            this.valid = valid;
        }

        public override Message Handle()
        {
            if (deck == null) return Fail("The argument 'deck' is missing.");
            DeckEntity entity = DeckEntity.FindFor(sender, deck);
            if (entity == null) return Fail("Could not find the deck " + deck);
            return new DeckCards(entity.Name(), entity.metadata, new List<Card>(entity.GetCards()), entity.GetResources(), entity.valid == true);
        }
    }
}
