/*
 * Copies a relic definition's id, name, texts and major flag into a plain view for the client.
 */
using CallersBane.Server.Campaign;

namespace platform.message.campaign {
	public class CampaignRelicView {
		public string id;
		public string name;
		public string text;
		public string flavor;
		public bool major;

		public CampaignRelicView(RelicDef relic) {
			this.id = relic.Id;
			this.name = relic.Name;
			this.text = relic.Text;
			this.flavor = relic.Flavor;
			this.major = relic.Major;
		}
	}
}
