using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Campaign
{
    public sealed class StoryBeat
    {
        public StoryBeat(string id, string at, BeatTrigger trigger, IEnumerable<StoryCondition> when,
            IEnumerable<StoryLine> lines, IEnumerable<StoryChoice> choices, IEnumerable<RoadEffect> effects)
        {
            // The id is required. StoryDef.Beat looks beats up by it, and the first match wins if
            // ids repeat.
            Id = id ?? throw new ArgumentNullException(nameof(id));
            At = at;
            Trigger = trigger;
            // Null lists become empty arrays, so callers can always iterate When, Lines, Choices
            // and Effects without a null check.
            When = (when ?? Enumerable.Empty<StoryCondition>()).ToArray();
            Lines = (lines ?? Enumerable.Empty<StoryLine>()).ToArray();
            Choices = (choices ?? Enumerable.Empty<StoryChoice>()).ToArray();
            Effects = (effects ?? Enumerable.Empty<RoadEffect>()).ToArray();
        }
        public string Id { get; }
        public string At { get; }
        public BeatTrigger Trigger { get; }
        public IReadOnlyList<StoryCondition> When { get; }
        public IReadOnlyList<StoryLine> Lines { get; }
        public IReadOnlyList<StoryChoice> Choices { get; }
        public IReadOnlyList<RoadEffect> Effects { get; }
    }
}
