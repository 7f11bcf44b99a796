using System;
using System.Collections.Generic;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// A line a character says, with what must be true of the patron and of the place for it to
    /// be said, and whether it is said once per road or once per account.
    /// </summary>
    public sealed class VoiceLine
    {
        // What has to be true before the line can be said at all.  Each of these is only asked
        // when it is there to say.
        public string Patron { get; set; }
        public string Land { get; set; }
        public string Kind { get; set; }
        public string Opponent { get; set; }
        public int Below { get; set; }
        public string Mood { get; set; }

        public VoiceLine(string id, string when, string speaker, bool oncePerRoad, string text)
        {
            Id = id;
            When = when;
            Speaker = speaker;
            OncePerRoad = oncePerRoad;
            Text = text;
        }

        public string Id { get; }
        public string When { get; }
        public string Speaker { get; }
        public bool OncePerRoad { get; }
        public string Text { get; }
    }

    /// <summary>
    /// What the voices of a campaign are saying, read from the voice file.  Each line is checked
    /// when the client reads it, so a line that is too long or malformed is reported instead of
    /// being shown.
    /// </summary>
    public sealed class VoiceBook
    {
        public IReadOnlyList<VoiceLine> Lines
        {
            get { return lines; }
        }

        /// <summary>The limit on the length of one line.</summary>
        public const int LongestLine = 200;
        public static readonly string[] Moments =
            { "start", "arrive", "stop", "briefing", "wonBattle", "lowIdols", "relic",
              "lost", "fulfilled", "broken", "gift" };

        readonly List<VoiceLine> lines = new List<VoiceLine>();
        readonly List<string> problems = new List<string>();

        public IReadOnlyList<string> Problems
        {
            get { return problems; }
        }

        [Serializable]
        sealed class VoiceFile
        {
            public VoiceEntry[] lines;
        }

        [Serializable]
        sealed class VoiceEntry
        {
            public string id;
            public string when;
            public string patron;
            public string land;
            public string kind;
            public string opponent;
            /// <summary>
            /// JsonUtility leaves a missing number at 0, so a line without below reads as 0.
            /// </summary>
            public int below;
            public string speaker;
            public string mood;
            public string once;
            public string text;
        }

        public static VoiceBook Parse(string json)
        {
            VoiceBook book = new VoiceBook();
            // A null or empty file gives an empty book with no problems, unlike a file that is
            // present but cannot be read.
            if (string.IsNullOrEmpty(json))
            {
                return book;
            }
            // A file that cannot be read is reported rather than taken for its words.
            VoiceFile file;
            try
            {
                file = JsonUtility.FromJson<VoiceFile>(json);
            }
            catch (ArgumentException error)
            {
                book.problems.Add("not valid JSON: " + error.Message);
                return book;
            }
            if (file == null || file.lines == null)
            {
                book.problems.Add("no lines");
                return book;
            }
            HashSet<string> ids = new HashSet<string>();
            for (int at = 0; at < file.lines.Length; at++)
            {
                VoiceEntry entry = file.lines[at];
                // A missing once defaults to "road", so a line with no once field is said once per
                // road.
                string once = string.IsNullOrEmpty(entry.once) ? "road" : entry.once;
                // HashSet.Add returns false on a repeat, so the second and later lines with the
                // same id are reported and dropped while the first is kept.
                if (string.IsNullOrEmpty(entry.id) || !ids.Add(entry.id))
                {
                    book.problems.Add("lines[" + at + "]: the id is missing or used twice: " + entry.id);
                    continue;
                }
                // Checks run in order and each failure skips the line, so a line reports only its
                // first problem.
                if (Array.IndexOf(Moments, entry.when) < 0)
                {
                    book.problems.Add(entry.id + ": when is one of " + string.Join(", ", Moments) + ", not " + entry.when);
                    continue;
                }
                if (entry.speaker != "patron" && entry.speaker != "opponent")
                {
                    book.problems.Add(entry.id + ": the speaker is patron or opponent, not " + entry.speaker);
                    continue;
                }
                if (once != "road" && once != "account")
                {
                    book.problems.Add(entry.id + ": once is road or account, not " + once);
                    continue;
                }
                // The limit counts UTF-16 characters, so a line of exactly 200 passes and 201 is
                // rejected.
                if (string.IsNullOrEmpty(entry.text) || entry.text.Length > LongestLine)
                {
                    book.problems.Add(entry.id + ": the text is empty or longer than " + LongestLine + " characters");
                    continue;
                }
                book.lines.Add(new VoiceLine(entry.id, entry.when, entry.speaker, once == "road", entry.text)
                {
                    Patron = Blank(entry.patron),
                    Land = Blank(entry.land),
                    Kind = Blank(entry.kind),
                    Opponent = Blank(entry.opponent),
                    Below = entry.below,
                    Mood = Blank(entry.mood),
                });
            }
            return book;
        }

        // An empty value and an absent one are the same thing: the need is not there.
        static string Blank(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
