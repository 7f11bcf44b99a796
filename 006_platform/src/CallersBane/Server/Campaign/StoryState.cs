/*
 * Mutable story progress for one road: flags, allies, enemies, owner overrides, goals, notes,
 * which beats have fired, and a bounded log of spoken lines. Say gives each non-empty batch of
 * lines a number and trims the log to the newest LogKept entries. LeftPlace lets beats answered
 * for later fire again.
 */
using System.Collections.Generic;

namespace CallersBane.Server.Campaign
{
    public sealed class StoryState
    {
        public const int LogKept = 40;

        public List<string> Flags { get; } = new List<string>();
        public List<string> Allies { get; } = new List<string>();
        public List<string> Enemies { get; } = new List<string>();
        /// <summary>
        /// Overrides here take precedence over the world in StoryCondition.OwnerOf; keys compare
        /// ordinally.
        /// </summary>
        public Dictionary<string, string> Owners { get; } = new Dictionary<string, string>(System.StringComparer.Ordinal);
        public List<string> Goals { get; } = new List<string>();
        public Dictionary<string, string> Notes { get; } = new Dictionary<string, string>(System.StringComparer.Ordinal);

        public List<string> Fired { get; } = new List<string>();
        public List<string> Later { get; } = new List<string>();
        public Dictionary<string, string> Battles { get; } = new Dictionary<string, string>(System.StringComparer.Ordinal);
        public List<string> Revealed { get; } = new List<string>();

        public int Seq { get; set; }
        public List<StoryEntry> Log { get; } = new List<StoryEntry>();
        public void Say(IEnumerable<StoryLine> lines)
        {
            var add = new List<StoryLine>(lines ?? System.Linq.Enumerable.Empty<StoryLine>());
            // An empty or null batch adds no entry and uses up no number.
            if (add.Count == 0) return;
            Seq++;
            Log.Add(new StoryEntry(Seq, add));
            // The oldest entries are dropped: at 41 entries one is removed, leaving 40. Seq is not
            // reset by trimming, so numbers keep rising.
            if (Log.Count > LogKept) Log.RemoveRange(0, Log.Count - LogKept);
        }
        /// <summary>
        /// On leaving a place, the beats answered for later may fire again on the next visit.
        /// </summary>
        public void LeftPlace()
        {
            // List.Remove takes out one occurrence of each id from Fired.
            foreach (string id in Later) Fired.Remove(id);
            Later.Clear();
        }
        public string Pending { get; set; }
        public BeatTrigger Context { get; set; }
        public string Ending { get; set; }
    }

    public sealed class StoryEntry
    {
        public StoryEntry(int seq, IEnumerable<StoryLine> lines)
        {
            Seq = seq;
            Lines = new List<StoryLine>(lines ?? System.Linq.Enumerable.Empty<StoryLine>());
        }
        public int Seq { get; }
        public IReadOnlyList<StoryLine> Lines { get; }
    }
}
