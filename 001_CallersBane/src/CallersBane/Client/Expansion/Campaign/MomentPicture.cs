using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// Which illustration a moment stands on: the moment's own picture, else
    /// the land's picture, else the game's menu background.
    /// </summary>
    internal static class MomentPicture
    {
        const string Folder = "Campaign/Moments/";

        /// <summary>The moment's picture, else that land, else the menu picture.</summary>
        public static Texture For(string id, string land)
        {
            // Resources.Load gives null for a missing asset, so each step falls through to the
            // next.
            var cut = string.IsNullOrEmpty(id)
                ? null : Resources.Load<Texture2D>(Folder + id);
            if (cut != null) return cut;
            var wide = string.IsNullOrEmpty(land)
                ? null : Resources.Load<Texture2D>("Campaign/Lands/" + land);
            // The menu background is always the last resort.
            return wide != null ? wide : ResourceManager.LoadTexture("DeckBuilder/bg");
        }
    }
}
