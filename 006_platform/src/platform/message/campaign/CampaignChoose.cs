/*
 * Passes the chosen choice id and card to the service's Choose through Act.
 */
using CallersBane.Server.Campaign;

namespace platform.message.campaign {
	public class CampaignChoose : CampaignMessage {
		public string choice;
		public int card;

		public override Message Handle() { return Act((s, p) => s.Choose(p, choice, card)); }
	}
}
