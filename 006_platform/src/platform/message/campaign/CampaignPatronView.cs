/*
 * Copies a patron definition into a flat client view. The patron's card name is resolved to a card
 * type id, and the view carries the kept card ids the caller passes in.
 */
using CallersBane.Server.Campaign;
using CallersBane.Gameplay;

namespace platform.message.campaign {
	public class CampaignPatronView {
		public string id;
		public string name;
		public int cardTypeId;
		public string faction;
		public bool open;
		public string hire;
		public string boon;
		public string boonText;
		public string boonId;
		public int[] kept;

		public CampaignPatronView(PatronDef patron, CardDatabase cards, int[] kept) {
			id = patron.Id;
			name = patron.Title;
			// A null card name, or a name that isn't found, yields id 0 instead of throwing.
			cardTypeId = cards.FindByNameNoThrow(patron.Card ?? "")?.Id ?? 0;
			faction = patron.Faction.ToString();
			open = patron.Open;
			hire = patron.Hire;
			// A patron without a boon leaves all three boon fields null.
			boon = patron.Boon?.Name;
			boonText = patron.Boon?.Text;
			boonId = patron.Boon?.Id;
			this.kept = kept;
		}
	}
}
