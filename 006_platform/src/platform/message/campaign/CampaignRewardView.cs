/*
 * Plain data holder for a reward: title, gold, relic, closing texts and a mended count.
 */
using CallersBane.Server.Campaign;

namespace platform.message.campaign {
	public class CampaignRewardView {
		public string title;
		public int gold;
		public CampaignRelicView relic;
		public string lastWord;
		public string parting;
		public int mended;
	}
}
