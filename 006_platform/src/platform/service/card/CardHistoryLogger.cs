/*
 * Records a card's new owner in the card history, after checking that neither the card nor the
 * owner is null.
 */
using com.valralor.commons.system;
using platform.model.entity;
using platform.model.entity.card;

namespace platform.service.card
{
    public class CardHistoryLogger
    {
        public void LogToOwnerHistory(Card card, Profile newOwner)
        {
            ObjectHelper.VerifyNotNull("Card", card);
            ObjectHelper.VerifyNotNull("New owner", newOwner);

            CardHistoryEntity.Update(newOwner, card);
        }
    }
}
