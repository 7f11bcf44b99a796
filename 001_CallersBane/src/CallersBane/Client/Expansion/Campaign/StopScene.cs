using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>The scene a stop is set in, when there is one: a camp by its land, a tavern or an event by its own reference.</summary>
    public static class StopScene
    {
        private const string Folder = "Campaign/Scenes/";

        /// <summary>The scene's picture name for a stop, or null when it has none.</summary>
        public static string For(CampaignNode n)
        {
            if (n == null || n.place) return null;                         // a town is the place itself, not a scene set in it
            // A camp's scene follows its land alone, with no check that the land is set.
            if (n.kind == "CAMP") return "Campaign/Scenes/camp-" + n.land;
            // Taverns and events need a reference of their own; any other kind has no scene.
            return (n.kind == "TAVERN" || n.kind == "EVENT") && !string.IsNullOrEmpty(n.@ref) ? Folder + n.@ref : null;
        }
    }
}
