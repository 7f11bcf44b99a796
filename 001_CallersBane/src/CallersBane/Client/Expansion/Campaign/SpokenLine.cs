using System.Text.RegularExpressions;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// One spoken beat: the speaker, the one line, the face and the words it is spoken in.
    /// </summary>
    public sealed class SpokenLine
    {
        public SpokenLine(string key, string speaker, int portraitTypeId, string portraitName, string text, string mood = "neutral")
        {
            Mood = mood;
            Key = key;
            Speaker = speaker;
            PortraitTypeId = portraitTypeId;
            PortraitName = portraitName;
            Text = text;
        }

        /// <summary>The line this was drawn for, so a finished one is not asked for again.</summary>
        public string Key { get; }
        public string Speaker { get; }
        /// <summary>The speaking card's own type; 0 for a voice with no card.</summary>
        public int PortraitTypeId { get; }
        public string PortraitName { get; }
        public string Text { get; }
        /// <summary>The face the line is spoken in.</summary>
        public string Mood { get; }

        /// <summary>The name for this portrait and mood: the speaker in lower case with dashes, then the mood.</summary>
        public static string FaceName(string speaker, string mood) =>
            Regex.Replace(speaker.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-') + "-" + mood;
    }
}
