/*
 * Accepts a trade invitation from the online player identified by profileId and sets up the shared
 * trade. Any trade the sender already has is cancelled first and both of its parties are told. The
 * invitation is then accepted, both players' other invites are cancelled, each player receives
 * both libraries, and both players enter the trade's room.
 */
using platform.model.entity;
using platform.service;
using platform.service.trade;
using platform.message.chat;
using platform.message.deck;
using platform.message.profile;
using platform.message.room;
using platform.model.entity.card;

namespace platform.message.trade {
    public class TradeAccept : TradeMessage {
        private int profileId;

        public override Message Handle() {
            Profile other = UserRegistry.ProfileFor(profileId);

            if (other == null) {
                return Fail("The user is not online.");
            }

            TradeView cancelled = TradeService.CancelTrade(sender, false);

            if (cancelled != null) {
                MessageCenter.Post(TradeResponse.CancelBargain(cancelled.from.profile, cancelled.to.profile), cancelled.from.profile, cancelled.to.profile);
            }

            TradeView view = TradeService.AcceptInvitation(other, sender);
            MessageCenter.Post(TradeResponse.AcceptRequest(view.from.profile, view.to.profile), view.from.profile, view.to.profile);
            TradeUtil.CancelAllInvites(view.from.profile);
            TradeUtil.CancelAllInvites(view.to.profile);
            // Both libraries go to both players, so each one can see the cards the other may
            // offer.
            MessageCenter.Post(new LibraryView(Card.FindByOwner(view.from.profile), view.from.profile.Id()), view.from.profile, view.to.profile);
            MessageCenter.Post(new LibraryView(Card.FindByOwner(view.to.profile), view.to.profile.Id()), view.from.profile, view.to.profile);
            Room room = Room.FindOrCreateByName(view.GetRoomName());
            MessageCenter.Post(new RoomEnter(room.name), view.from.profile, view.to.profile);
            RoomRegistry.OnEnterRoom(room, view.from.profile);
            RoomRegistry.OnEnterRoom(room, view.to.profile);
            // Returns null. All replies to the two players are posted through MessageCenter above.
            return null;
        }
    }
}
