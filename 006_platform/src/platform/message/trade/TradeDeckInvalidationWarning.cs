/*
 * Message carrying deck names. The list constructor copies the given sequence, while the empty
 * constructor leaves deckNames null.
 */
using System.Collections.Generic;

namespace platform.message.trade
{
    public class TradeDeckInvalidationWarning : Message
    {
        public List<string> deckNames;

        public TradeDeckInvalidationWarning()
        {
        }

        public TradeDeckInvalidationWarning(IEnumerable<string> invalidDecks)
        {
            deckNames = new List<string>(invalidDecks);
        }
    }
}
