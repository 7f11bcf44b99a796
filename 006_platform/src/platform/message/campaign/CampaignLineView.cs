/*
 * Plain data holder for one spoken line: speaker, mood and text.
 */
namespace platform.message.campaign {
	public class CampaignLineView {
		public string speaker;
		public string mood;
		public string text;
	}
}
