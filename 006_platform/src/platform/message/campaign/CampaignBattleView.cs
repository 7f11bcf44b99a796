/*
 * Plain data holder for one campaign battle shown to the client; @ref lets a field use the keyword
 * name ref.
 */
namespace platform.message.campaign {
	public class CampaignBattleView {
		public string kind;
		public string title;
		public string opponent;
		public string text;
		public string twist;
		public string difficulty;
		public bool fought;
		public string @ref;
		public string allies;
		public string background;
		public int gold;
		public string relic;
	}
}
