/*
 * Plain data holder pairing a sequence number with the lines of one entry.
 */
namespace platform.message.campaign {
	public class CampaignEntryView {
		public int seq;
		public CampaignLineView[] lines;
	}
}
