/*
 * Invites an online profile to trade after a chain of checks on both sides. Demo or restricted
 * senders, offline targets, targets not accepting trades, self-trades and demo targets each get a
 * failure. A sender blocked by the target gets a plain Ok and no invite is sent. Otherwise any
 * trade the sender is in is cancelled and both parties are told, before the new invitation is
 * forwarded to the invitee.
 */
using platform.model.entity;
using platform.service;
using platform.service.friend;
using platform.service.moderator;
using platform.service.trade;

namespace platform.message.trade
{
    public class TradeInvite : TradeMessage
    {
        private int profileId;

        public override Message Handle()
        {
            if (sender.IsDemo())
                return DemoFail();

            if (ModeratorService.IsRestricted(sender))
                return RestrictedFail();

            var profile = UserRegistry.ProfileFor(profileId);
            if (profile == null)
                return Fail("The profile to invite for trade is not online.");

            if (!ProfileData.FindOrCreate(profile).acceptTrades)
                return Fail("profile doesn't accept trades");

            if (profile.Equals(sender))
                return Fail("You can't trade with yourself.");

            if (profile.IsDemo())
                return Fail("You can't trade with demo accounts.");

            // Gives the same Ok as a real invite, but no invitation is created or forwarded.
            if (FriendService.HasBlocked(profile, sender))
                return Ok();

            // cancel any ongoing trades
            var bargain = TradeService.CancelTrade(sender, false);
            // A null result posts no cancel notice.
            if (bargain != null)
                MessageCenter.Post(TradeResponse.CancelBargain(bargain.from.profile, bargain.to.profile),
                    bargain.from.profile, bargain.to.profile);

            var view = TradeService.Invite(sender, profile);
            MessageCenter.Post(new TradeInviteForward(view.from.profile), view.to.profile);
            return Ok();
        }
    }
}
