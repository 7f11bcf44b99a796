using System.Collections.Generic;
using platform.model.entity.deck;

namespace platform.message.deck
{
    /// <summary>
    /// Request and reply: the sender's decks, newest first, without their scrolls.
    /// </summary>
    public class DeckList : ReceivableMessage
    {
        private List<DeckInfo> decks;

        public override Message Handle()
        {
            decks = DeckEntity.FindDeckInfoFor(sender);
            return this;
        }
    }
}
