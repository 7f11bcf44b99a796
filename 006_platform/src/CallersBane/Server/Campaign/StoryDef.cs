/*
 * Immutable definition of a story: its patron, start, seat and opening thresholds, with its goals,
 * beats, endings, battle setup rules and initial place owners. The same file holds small records
 * for endings, goals and spoken lines. Null inputs become empty collections or defaults, so
 * readers need not check for null; Patron, every id and every line's text are required. Beat and
 * Ending look items up by id with a linear search.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Campaign
{
    public sealed class StoryDef
    {
        public StoryDef(string patron, string start, string seat, int openGoals, int openWins,
            IEnumerable<StoryGoal> goals, IEnumerable<StoryBeat> beats, IEnumerable<StoryEnding> endings,
            IEnumerable<BattleSetupRule> battleSetups, IReadOnlyDictionary<string, string> owners)
        {
            Patron = patron ?? throw new ArgumentNullException(nameof(patron));
            Start = start;
            Seat = seat;
            OpenGoals = openGoals;
            OpenWins = openWins;
            Goals = (goals ?? Enumerable.Empty<StoryGoal>()).ToArray();
            Beats = (beats ?? Enumerable.Empty<StoryBeat>()).ToArray();
            Endings = (endings ?? Enumerable.Empty<StoryEnding>()).ToArray();
            BattleSetups = (battleSetups ?? Enumerable.Empty<BattleSetupRule>()).ToArray();
            // The dictionary is kept as passed, not copied, so later changes by the caller show
            // through.
            Owners = owners ?? new Dictionary<string, string>();
        }

        public string Patron { get; }
        public string Start { get; }
        public string Seat { get; }
        public int OpenGoals { get; }
        public int OpenWins { get; }
        public IReadOnlyList<StoryGoal> Goals { get; }
        public IReadOnlyList<StoryBeat> Beats { get; }
        public IReadOnlyList<StoryEnding> Endings { get; }
        public IReadOnlyList<BattleSetupRule> BattleSetups { get; }
        public IReadOnlyDictionary<string, string> Owners { get; }

        /// <summary>
        /// The first beat with that id is returned, so any later duplicate is never found, and the
        /// result is null when none matches.
        /// </summary>
        public StoryBeat Beat(string id) => Beats.FirstOrDefault(b => b.Id == id);

        /// <summary>
        /// Same lookup rule as Beat: the first match, or null.
        /// </summary>
        public StoryEnding Ending(string id) => Endings.FirstOrDefault(e => e.Id == id);
    }

    public sealed class StoryEnding
    {
        public StoryEnding(string id, string title, string text)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            // A missing title falls back to the id, and missing text becomes empty.
            Title = title ?? id;
            Text = text ?? "";
        }
        public string Id { get; }
        public string Title { get; }
        public string Text { get; }
    }

    public sealed class StoryGoal
    {
        public StoryGoal(string id, string title, string text)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            // Same defaults as StoryEnding.
            Title = title ?? id;
            Text = text ?? "";
        }
        public string Id { get; }
        public string Title { get; }
        public string Text { get; }
    }

    public sealed class StoryLine
    {
        public StoryLine(string speaker, string mood, string text)
        {
            Speaker = speaker ?? "";
            // A null or empty mood becomes "neutral", while a null speaker becomes empty.
            Mood = string.IsNullOrEmpty(mood) ? "neutral" : mood;
            Text = text ?? throw new ArgumentNullException(nameof(text));
        }
        public string Speaker { get; }
        public string Mood { get; }
        public string Text { get; }
    }
}
