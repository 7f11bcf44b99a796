/*
 * Answers a request with the sender's campaign view, and Push sends that same view unasked to any
 * profile that UserRegistry finds.
 */
using CallersBane.Server.Campaign;
using platform.service;

namespace platform.message.campaign {
	public class CampaignInfo : CampaignMessage {
		public CampaignView campaign;

		public CampaignInfo() {}

		public CampaignInfo(CampaignView campaign) {
			this.campaign = campaign;
		}

		public override Message Handle() {
			var service = Service();
			// When there is no campaign service, the reply still goes out, carrying a null
			// campaign.
			return new CampaignInfo(service == null ? null : CampaignView.For(service, sender.Id().Value));
		}

		public static void Push(CampaignService service, int profileId) {
			var profile = UserRegistry.ProfileFor(profileId);
			// A profile id the registry doesn't resolve gets nothing.
			if (profile != null) MessageCenter.Post(new CampaignInfo(CampaignView.For(service, profileId)), profile);
		}
	}
}
