/*
 * Picks the given card for the sender through Act.
 */
using CallersBane.Server.Campaign;

namespace platform.message.campaign {
	public class CampaignPick : CampaignMessage {
		public int card;

		public override Message Handle() { return Act((s, p) => s.Pick(p, card)); }
	}
}
