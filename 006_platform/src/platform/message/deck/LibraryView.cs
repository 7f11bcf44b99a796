using System.Collections.Generic;
using platform.model.entity.card;

namespace platform.message.deck
{
    /// <summary>
    /// Request and reply: every scroll a profile owns. It is also sent unasked after a trade,
    /// once for each side.
    /// </summary>
    public class LibraryView : ReceivableMessage
    {
        private List<Card> cards;
        private int? profileId;

        public LibraryView()
        {
        }

        public LibraryView(List<Card> cards, int? profileId)
        {
            this.cards = cards;
            this.profileId = profileId;
        }

        public override Message Handle()
        {
            return new LibraryView(Card.FindByOwner(sender), sender.Id());
        }
    }
}
