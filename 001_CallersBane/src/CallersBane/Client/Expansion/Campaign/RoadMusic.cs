using System;
using System.Collections.Generic;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// The road's tracks by faction: the map background and a bout's music name the faction of the land the
    /// road stands in, or a place's own battle track where it has one, and nothing for a land without a
    /// known faction, so the host's own music plays there.
    /// </summary>
    public sealed class RoadMusic
    {
        /// <summary>The folder the road's tracks are found under.</summary>
        public const string Folder = "Campaign/Music/";

        /// <summary>Every faction a land may name and have tracks for.</summary>
        private static readonly string[] Factions = new[] { "GROWTH", "ORDER", "ENERGY", "DECAY" };

        /// <summary>Each named place's own bout track, where its faction's generic one is not used.</summary>
        private static readonly Dictionary<string, string> PlaceBattles = new Dictionary<string, string>
        {
            { "aes-mora", "Battle_AesMora" },
        };

        /// <summary>
        /// The faction of each land; a land naming no faction, or one without tracks, is not entered.
        /// </summary>
        private readonly Dictionary<string, string> factionOfLand = new Dictionary<string, string>();

        /// <summary>
        /// The road's lands' music, read from their land files: each land's faction, by the land's id.
        /// </summary>
        public static RoadMusic Parse(IEnumerable<string> lands)
        {
            RoadMusic music = new RoadMusic();
            foreach (string json in lands ?? new string[0])
            {
                LandFile land;
                try
                {
                    // An empty entry reads as no land and is skipped below.
                    land = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<LandFile>(json);
                }
                catch (ArgumentException)
                {
                    // A land file that cannot be read is skipped.
                    continue;
                }

                // Uppercased once for the comparison, so a file written "Energy" answers the same as
                // "ENERGY".
                string faction = land?.faction?.ToUpperInvariant();
                // A land is entered only with an id and one of the four factions; a later file
                // with the same id replaces the earlier.
                if (!string.IsNullOrEmpty(land?.id) && Array.IndexOf(Factions, faction) >= 0)
                {
                    music.factionOfLand[land.id] = faction;
                }
            }

            return music;
        }

        /// <summary>The map background's track over the land <c>land</c>, or null where it has none.</summary>
        public string OnMap(string land)
        {
            return Track("Map_", land);
        }

        /// <summary>
        /// A bout's track: the place's own when it has one, otherwise the land's — and null where there is no
        /// land to go by at all.
        /// </summary>
        public string InBattle(string land, string node)
        {
            // A place's own track wins over its land's even where the land has no known faction.
            if (node != null && PlaceBattles.TryGetValue(node, out string track))
            {
                return Folder + track;
            }

            return Track("Battle_", land);
        }

        /// <summary>
        /// The track's whole path, such as Campaign/Music/Map_Growth, or null for a land this road has not
        /// loaded a faction for.
        /// </summary>
        private string Track(string kind, string land)
        {
            if (land == null || !factionOfLand.TryGetValue(land, out string faction))
            {
                return null;
            }

            // The stored faction is upper case, so ORDER gives Campaign/Music/Battle_Order for a
            // bout.
            return Folder + kind + faction.Substring(0, 1) + faction.Substring(1).ToLowerInvariant();
        }

        /// <summary>The crossfade between tracks, in seconds.</summary>
        public const float Crossfade = 5f;

        /// <summary>A land file's id and faction, the two of its fields the music needs.</summary>
        [Serializable]
        private sealed class LandFile
        {
            public string id;
            public string faction;
        }
    }
}
