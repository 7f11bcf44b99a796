/*
 * Closes the sender's run; a missing keep list is passed as an empty array, never null.
 */
using CallersBane.Server.Campaign;

namespace platform.message.campaign {
	public class CampaignClose : CampaignMessage {
		public int[] keep;

		public override Message Handle() { return Act((s, p) => s.Close(p, keep ?? new int[0])); }
	}
}
