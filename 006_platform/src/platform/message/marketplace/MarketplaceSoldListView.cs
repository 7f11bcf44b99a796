/*
 * Replies to non-demo senders with their sold marketplace transactions. Each transaction is
 * flattened into a TransactionInfo holding its ids, card type, level, price, fee, claim state and
 * card id.
 */
using System;
using System.Collections.Generic;
using platform.model.entity.marketplace;
using platform.service.marketplace;
using platform.util;

namespace platform.message.marketplace
{
    public class MarketplaceSoldListView:MarketplaceMessage
    {
        private List<TransactionInfo> sold = new List<TransactionInfo>();


        /// <summary>
        /// The sold list starts empty, and this constructor appends one entry per transaction,
        /// keeping the order the service returned.
        /// </summary>
        public MarketplaceSoldListView(List<MarketplaceTransaction> sold)
        {
            foreach (var trans in sold)
            {
                this.sold.Add(new TransactionInfo(trans));
            }
        }

        public override platform.message.Message Handle()
        {
          if(sender.IsDemo())return DemoFail();

            try
            {
                return new MarketplaceSoldListView(GetMarketplaceService().GetSold(sender));
            }
            catch (ArgumentException ex)
            {
                return Fail(ex.Message);
            }
        }


        /// <summary>
        /// Plain snapshot of one transaction. cardType keeps only the id of the card type, not the
        /// type object.
        /// </summary>
        class TransactionInfo {
          private long? transactionId;
          private short? cardType;
          private sbyte? level;
          private int? sellPrice;
          private int? fee;
          private bool claimed;
          private readonly long? cardId;


          public TransactionInfo(MarketplaceTransaction trans)
          {
            transactionId = trans.Id();
            cardType = trans.GetCardType().Id();
            level = trans.GetLevel();
            sellPrice = trans.GetSellPrice();
            claimed = trans.IsClaimed();
            fee = trans.GetFee();
            cardId = trans.GetCardId();
          }
        }
    }
}
