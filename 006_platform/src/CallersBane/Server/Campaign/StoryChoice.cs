using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Campaign
{
    public sealed class StoryChoice
    {
        public StoryChoice(string label, IEnumerable<StoryCondition> when, string reason, IEnumerable<StoryLine> lines,
            IEnumerable<RoadEffect> effects, bool later = false)
        {
            // The label is required and every list defaults to empty. Reason may be null.
            Label = label ?? throw new ArgumentNullException(nameof(label));
            When = (when ?? Enumerable.Empty<StoryCondition>()).ToArray();
            Reason = reason;
            Lines = (lines ?? Enumerable.Empty<StoryLine>()).ToArray();
            Effects = (effects ?? Enumerable.Empty<RoadEffect>()).ToArray();
            Later = later;
        }

        public bool Later { get; }

        public string Label { get; }
        public IReadOnlyList<StoryCondition> When { get; }
        public string Reason { get; }
        public IReadOnlyList<StoryLine> Lines { get; }
        public IReadOnlyList<RoadEffect> Effects { get; }
    }
}
