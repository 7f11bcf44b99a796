/*
 * Declines a trade invitation from the online profile with profileId. The service records the
 * decline, and the DeclineRequest response goes only to the view's from profile.
 */
using platform.model.entity;
using platform.service;
using platform.service.trade;

namespace platform.message.trade
{
    public class TradeDecline : TradeMessage
    {
        private int profileId;

        public override Message Handle()
        {
            var profile = UserRegistry.ProfileFor(profileId);
            if (profile == null)
                return Fail("The user is not online.");

            var view = TradeService.DeclineInvitation(profile, sender);
            MessageCenter.Post(
                TradeResponse.DeclineRequest(view.from.profile, view.to.profile),
                view.from.profile
            );

            // The decline notice goes out only through MessageCenter above; this handler returns
            // null rather than Ok().
            return null;
        }
    }
}
