/*
 * Plain data holder for one campaign choice shown to the client, with its price and enabled state.
 */
namespace platform.message.campaign {
	public class CampaignChoiceView {
		public string id;
		public string label;
		public string text;
		public int price;
		public bool enabled;
		public string reason;
		public int card;
		public int copies;
		public bool needsCard;
		public string relic;
	}
}
