/*
 * Defines a tavern with its title, text and options. Each option has a cost and effects, and may
 * also carry a fight, win effects and an about text. Null inputs fall back to defaults: the title
 * to the id, text to empty, and sequences to empty arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Campaign
{
    public sealed class TavernDef
    {
        public TavernDef(string id, string title, string text, IEnumerable<TavernOption> options)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Title = title ?? id;
            Text = text ?? "";
            Options = (options ?? Enumerable.Empty<TavernOption>()).ToArray();
        }

        public string Id { get; }
        public string Title { get; }
        public string Text { get; }
        public IReadOnlyList<TavernOption> Options { get; }
    }

    public sealed class TavernOption
    {
        public TavernOption(string label, string text, int cost, IEnumerable<RoadEffect> effects)
            : this(label, text, cost, effects, null, null, null) { }

        public TavernOption(string label, string text, int cost, IEnumerable<RoadEffect> effects, string about, EncounterDef fight, IEnumerable<RoadEffect> win)
        {
            Label = label ?? throw new ArgumentNullException(nameof(label));
            Text = text ?? "";
            Cost = cost;
            Effects = (effects ?? Enumerable.Empty<RoadEffect>()).ToArray();
            About = about;
            Fight = fight;
            Win = (win ?? Enumerable.Empty<RoadEffect>()).ToArray();
        }

        public string About { get; }
        public EncounterDef Fight { get; }
        public IReadOnlyList<RoadEffect> Win { get; }

        /// <summary>
        /// True when any effect is a Transform; it is recomputed on each read.
        /// </summary>
        public bool NeedsCard => Effects.Any(e => e.Kind == RoadEffectKind.Transform);

        public string Label { get; }
        public string Text { get; }
        public int Cost { get; }
        public IReadOnlyList<RoadEffect> Effects { get; }
    }
}
