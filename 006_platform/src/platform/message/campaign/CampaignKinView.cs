/*
 * Plain data holder for a pair of integers, from and to.
 */
namespace platform.message.campaign {
	public class CampaignKinView {
		public int from;
		public int to;
	}
}
