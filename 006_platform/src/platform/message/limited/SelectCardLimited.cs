using platform.service;
using platform.service.limited;

namespace platform.message.limited
{
    /// <summary>
    /// Picks one of the offered scroll types into the sender's limited collection and sends the
    /// next offer while the collection is not full.
    /// </summary>
    public class SelectCardLimited : LimitedMessage
    {
        public short? cardTypeId;

        public override Message Handle()
        {
            if (cardTypeId == null) return Fail("The argument 'cardTypeId' is missing.");
            LimitedService.SelectCard(sender, cardTypeId);
            if (LimitedService.GetCollectionCards(sender).Count < LimitedService.COLLECTION_SIZE)
            {
                MessageCenter.Post(new NextCardsLimited(sender), sender);
            }
            return Ok();
        }
    }
}
