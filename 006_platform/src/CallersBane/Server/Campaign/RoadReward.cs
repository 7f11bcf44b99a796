/*
 * Immutable record of what a road pays out: a title, gold, a relic, closing words and an optional
 * parting line. Only Mended can change after construction.
 */
namespace CallersBane.Server.Campaign
{
    public sealed class RoadReward
    {
        public RoadReward(string title, int gold, string relic, string lastWord, string parting = null)
        {
            Title = title;
            Gold = gold;
            Relic = relic;
            LastWord = lastWord;
            Parting = parting;
        }

        public string Parting { get; }

        public string Title { get; }
        public int Gold { get; }
        public string Relic { get; }
        public string LastWord { get; }
        public int Mended { get; set; }
    }
}
