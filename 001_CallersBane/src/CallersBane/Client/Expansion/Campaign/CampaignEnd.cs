namespace CallersBane.Client.Expansion.Campaign {
    /// <summary>
    /// The end of a campaign as the server sends it, read field by field from JSON: how it ended, what it earned, and its text.
    /// </summary>
    public class CampaignEnd {
        public string outcome;
        public int gold;
        public int wins;
        public int goals;
        public string title;
        public string text;
        /// <summary>The scrolls that may be kept, and how many of them.</summary>
        public int[] keepable;
        public int keepMax;
    }
}
