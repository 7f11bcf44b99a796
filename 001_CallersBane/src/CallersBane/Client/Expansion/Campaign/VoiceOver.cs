using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// The spoken words of a campaign: which clip each line of the voice file is pressed as,
    /// built from the voice manifest.
    /// </summary>
    public sealed class VoiceOver
    {
        public const string Folder = "Campaign/Voice/";
        readonly Dictionary<string, string> clips = new Dictionary<string, string>();
        readonly Dictionary<string, string> picks = new Dictionary<string, string>();

        public int Count
        {
            get { return clips.Count; }
        }

        public int Picks
        {
            get { return picks.Count; }
        }

        [Serializable]
        sealed class VoiceOverFile
        {
            public VoiceOverEntry[] lines;
            public VoiceOverEntry[] picks;
        }

        [Serializable]
        sealed class VoiceOverEntry
        {
            public string patron;
            public string speaker;
            public string text;
            public string clip;
        }

        public static VoiceOver Parse(string json)
        {
            VoiceOver overlay = new VoiceOver();
            if (string.IsNullOrEmpty(json))
            {
                return overlay;
            }
            // A manifest that cannot be read leaves the campaign without voices.
            VoiceOverFile file;
            try
            {
                file = JsonUtility.FromJson<VoiceOverFile>(json);
            }
            catch (ArgumentException)
            {
                return overlay;
            }
            // A null file or a missing list is read as empty, so one list can be present without
            // the other.
            foreach (VoiceOverEntry entry in file != null && file.lines != null ? file.lines : new VoiceOverEntry[0])
            {
                if (!string.IsNullOrEmpty(entry.text) && !string.IsNullOrEmpty(entry.clip))
                {
                    // A later entry with the same key replaces an earlier one, so the last clip in
                    // the manifest wins.
                    overlay.clips[Key(entry.speaker, entry.text)] = entry.clip;
                }
            }
            foreach (VoiceOverEntry item in file != null && file.picks != null ? file.picks : new VoiceOverEntry[0])
            {
                if (!string.IsNullOrEmpty(item.patron) && !string.IsNullOrEmpty(item.clip))
                {
                    // Picks are keyed by the exact patron string, not squashed, so case must match
                    // the caller's.
                    overlay.picks[item.patron] = item.clip;
                }
            }
            return overlay;
        }

        /// <summary>
        /// The clip that plays while the patron is choosing their character: the saying of the
        /// kind they just chose.  Null if the campaign has no voice for it.
        /// </summary>
        public string PickFor(string patron)
        {
            string name;
            return (patron != null && picks.TryGetValue(patron, out name)) ? Folder + name : null;
        }

        /// <summary>The clip that plays with a line of the voice file, or null if there is none.</summary>
        public string ClipFor(SpokenLine line)
        {
            string name;
            if (line == null || !clips.TryGetValue(Key(line.Speaker, line.Text), out name))
            {
                return null;
            }
            return Folder + name;
        }

        // What counts as the same line: case, punctuation and breaks aside.
        static string Key(string speaker, string text)
        {
            // The bar keeps speaker and text apart in the key; Squash never leaves a bar in either
            // part.
            return Squash(speaker) + "|" + Squash(text);
        }

        static string Squash(string words)
        {
            // Everything outside a-z and 0-9 is dropped after lowering, so "Hold, fast!" and "hold
            // fast" give the same key; letters outside a-z, such as accented ones, are dropped
            // too.
            return Regex.Replace((words ?? "").ToLowerInvariant(), "[^a-z0-9]+", "");
        }
    }
}
