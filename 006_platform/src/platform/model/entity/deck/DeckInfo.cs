/*
 * Plain summary of one deck, built from a row, carrying its name, resources, validity, update time
 * and description.
 */
using java.util;

namespace platform.model.entity.deck
{
	public class DeckInfo
	{
		public string name;
		public string resources;
		public bool? valid;
		public Calendar updated;
		public long timestamp; // updated in milliseconds since the epoch
		public string description;

		public DeckInfo(string name, string resources, bool? valid, Calendar updated, string description)
		{
			this.name = name;
			this.resources = resources;
			this.valid = valid;
			this.updated = updated;
			// A missing update time yields timestamp 0.
			this.timestamp = updated != null ? updated.GetTimeInMillis() : 0L;
			this.description = description;
		}
	}
}
