/*
 * Leaves the sender's campaign through the shared Act helper.
 */
using CallersBane.Server.Campaign;

namespace platform.message.campaign {
	public class CampaignLeave : CampaignMessage {
		public override Message Handle() { return Act((s, p) => s.Leave(p)); }
	}
}
