/*
 * Plain data holder for a finished run's outcome, totals and the cards the player may keep.
 */
namespace platform.message.campaign {
	public class CampaignEndView {
		public string outcome;
		public int gold;
		public int wins;
		public int goals;
		public string title;
		public string text;
		public int[] keepable;
		public int keepMax;
	}
}
