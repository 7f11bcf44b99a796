/*
 * Plain data holder for one campaign goal and whether it is done.
 */
namespace platform.message.campaign {
	public class CampaignGoalView {
		public string id;
		public string title;
		public string text;
		public bool done;
	}
}
