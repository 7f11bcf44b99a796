/*
 * Abandons the sender's campaign run through the shared Act helper.
 */
using CallersBane.Server.Campaign;

namespace platform.message.campaign {
	public class CampaignAbandon : CampaignMessage {
		public override Message Handle() { return Act((s, p) => s.Abandon(p)); }
	}
}
