namespace CallersBane.Client.Expansion.Campaign {
    /// <summary>
    /// A campaign battle as the server sends it, read field by field from JSON.
    /// </summary>
    public class CampaignBattle {
        public string kind;
        public string title;
        public string opponent;
        public string text;
        public string twist;
        public bool fought;
        /// <summary>
        /// The @ prefix lets this field be named ref, which is a C# keyword.
        /// </summary>
        public string @ref;
        public string allies;
        public string difficulty;
        public string background;
        /// <summary>What winning earns: gold, and a relic where the battle carries one.</summary>
        public int gold;
        public string relic;
    }
}
