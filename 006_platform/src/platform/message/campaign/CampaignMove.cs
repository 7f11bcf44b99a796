/*
 * Moves the sender to the named node through Act.
 */
using CallersBane.Server.Campaign;

namespace platform.message.campaign {
	public class CampaignMove : CampaignMessage {
		public string node;

		public override Message Handle() { return Act((s, p) => s.Move(p, node)); }
	}
}
