using System.Collections.Generic;
using System.Globalization;
using java.util;
using platform.model.entity.card;
using platform.model.entity.deck;
using platform.service.achievement;

namespace platform.message.deck
{
    /// <summary>
    /// Saves the sender's deck under a name, creating it or replacing its scrolls. Every scroll
    /// must be the sender's own. A deck that breaks the deck rules is still saved, marked not
    /// valid, and the reply is Ok.
    /// </summary>
    public class DeckSave : ReceivableMessage
    {
        public string name;
        public string metadata;
        /// <summary>
        /// The ids of the scrolls, as text; an id listed twice counts once.
        /// </summary>
        public List<string> cards;

        public override Message Handle()
        {
            if (name == null || name.Trim().Length == 0) return Fail("The deck needs a name.");
            if (cards == null) return Fail("The argument 'cards' is missing.");

            List<long> ids = new List<long>();
            foreach (string s in cards)
            {
                long id;
                if (s == null || !long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    return Fail("Invalid scroll id: " + s);
                if (!ids.Contains(id)) ids.Add(id);
            }
            List<Card> owned = Card.FindCardsByOwner(ids, sender);
            if (owned.Count != ids.Count) return Fail("The deck holds scrolls you don't own.");

            DeckEntity deck = DeckEntity.FindFor(sender, name);
            if (deck == null)
            {
                deck = new DeckEntity(name, sender);
                deck.Create();
            }
            // A save without metadata keeps the deck's earlier layout.
            if (metadata != null) deck.metadata = metadata;
            deck.SaveWithCards(new JavaHashSet<Card>(owned));
            Achievements.DeckSave.Unlock(sender);
            return Ok();
        }
    }
}
