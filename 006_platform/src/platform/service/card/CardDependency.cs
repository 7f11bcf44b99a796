/*
 * Records one card type and the names of the decks that would lack it; the constructor copies the
 * names into its own list.
 */
using System.Collections.Generic;

namespace platform.service.card
{
    public class CardDependency
    {
        public readonly short? cardTypeId;
        public readonly List<string> deckNames;

        public CardDependency(short? cardTypeId, ICollection<string> deckNames)
        {
            this.cardTypeId = cardTypeId;
            this.deckNames = new List<string>(deckNames);
        }
    }
}
