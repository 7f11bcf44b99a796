/*
 * Cancels the sender's trade and tells both sides with a CancelBargain response. It then posts a
 * system "Trade ended." line to the trade's chat room, which is found or created from the view's
 * hashed room name.
 */
using platform.message.chat;
using platform.service;
using platform.service.trade;

namespace platform.message.trade
{
    public class TradeCancel : TradeMessage
    {
        public override Message Handle()
        {
            var view = TradeService.CancelTrade(sender, true);
            MessageCenter.Post(TradeResponse.CancelBargain(view.from.profile, view.to.profile), view.from.profile,
                view.to.profile);
            var room = Room.FindOrCreateByName(view.GetRoomName());
            MessageCenter.Post(new RoomChatMessage(room.name, "System", "Trade ended."), room);
            return Ok();
        }
    }
}
