/*
 * Lists the sender's active limited decks. Each deck record is paired with the limited entity
 * found under the deck's own id, and this message is returned with the filled list.
 */
using System.Collections.Generic;
using platform.model.entity.limited;

namespace platform.message.limited
{
    public class DeckListLimited : LimitedMessage
    {
        private readonly List<LimitedDeckInfo> decks = new List<LimitedDeckInfo>();

        public override Message Handle()
        {
            foreach (LimitedDeckEntity entity in LimitedDeckEntity.ActiveFor(sender))
            {
                LimitedEntity challenge = LimitedEntity.Find(entity.Id().Value);
                decks.Add(new LimitedDeckInfo(challenge, entity));
            }
            return this;
        }
    }
}
