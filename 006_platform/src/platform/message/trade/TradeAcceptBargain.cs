/*
 * Records the sender's acceptance of the current trade terms and sends the updated trade view to
 * both parties.
 */
using platform.model.entity;
using platform.service;
using platform.service.trade;
using platform.message.chat;
using platform.message.profile;

namespace platform.message.trade {
    public class TradeAcceptBargain : TradeMessage {
        public override Message Handle() {
            TradeView view = TradeService.AcceptBargin(sender);
            MessageCenter.Post(view, view.from.profile, view.to.profile);

            // Once both sides have accepted, the trade room gets a system chat line and each
            // player gets refreshed profile data.
            if (view.BothAccepted()) {
                Room room = Room.FindOrCreateByName(view.GetRoomName());
                MessageCenter.Post(new RoomChatMessage(room.name, "System", "Trade completed."), room);
                MessageCenter.Post(new ProfileDataInfo(view.from.profile), view.from.profile);
                MessageCenter.Post(new ProfileDataInfo(view.to.profile), view.to.profile);
            }

            return Ok();
        }
    }
}
