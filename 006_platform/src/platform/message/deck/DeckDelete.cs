using platform.model.entity.deck;

namespace platform.message.deck
{
    /// <summary>
    /// Deletes one of the sender's decks; its scrolls stay in his library.
    /// </summary>
    public class DeckDelete : ReceivableMessage
    {
        public string name;

        public override Message Handle()
        {
            if (name == null) return Fail("The argument 'name' is missing.");
            DeckEntity deck = DeckEntity.FindFor(sender, name);
            if (deck == null) return Fail("Could not find the deck " + name);
            deck.Delete();
            return Ok();
        }
    }
}
