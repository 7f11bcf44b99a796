/*
 * Stores the sender's accept-trades choice on their profile data, creating that record if needed,
 * then notifies room users and replies Ok.
 */
using platform.model.entity;
using platform.service;
using platform.message.challenge;

namespace platform.message.trade {
    public class SetAcceptTrades : GameChallengeMessage {
        public bool acceptTrades;

        public override Message Handle() {
            ProfileData.FindOrCreate(sender).acceptTrades = acceptTrades;
            RoomRegistry.NotifyRoomUsersOfUpdate(sender);
            return Ok();
        }
    }
}
