using System;
using System.Collections.Generic;
using System.IO;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// The card catalog that ships with the rules, embedded in this assembly: data/card_types.json
    /// is the card_types table in the form CardDatabase.FromJson reads, and the files of
    /// data/content/ are laid over it as a ContentOverlay. Entries with "enabled": false
    /// (unimplemented or broken cards) come in only when includeDisabled is set.
    /// </summary>
    public static class GameContent
    {
        public static CardDatabase Cards(bool includeDisabled)
        {
            var files = new List<KeyValuePair<string, string>>();
            foreach (string name in typeof(GameContent).Assembly.GetManifestResourceNames())
            {
                string path = name.Replace('\\', '/');
                if (path.StartsWith("content/", StringComparison.Ordinal))
                    files.Add(new KeyValuePair<string, string>(path.Substring("content/".Length), Read(name)));
            }
            ContentOverlay overlay = ContentOverlay.Parse(files);
            ContentOverlay.Result result = overlay.Apply(Read("card_types.json"), null, includeDisabled);
            if (overlay.HasErrors)
                throw new InvalidOperationException("Card content has errors:\n" + overlay.Report());
            return result.Database();
        }

        private static string Read(string resource)
        {
            using (Stream s = typeof(GameContent).Assembly.GetManifestResourceStream(resource)
                              ?? throw new FileNotFoundException("Missing embedded resource " + resource))
            using (var reader = new StreamReader(s))
                return reader.ReadToEnd();
        }
    }
}
