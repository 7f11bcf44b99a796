/*
 * Snapshots one player's resources and hand, library and graveyard sizes. It adds cost and rule
 * updates taken from the gameplay layer's wire form and converted to Gson trees with ToTree.
 */
using System.Collections.Generic;
using CallersBane.Gameplay;
using platform.util;
using com.google.gson;
using Player = battle.Player;

namespace platform.message.types {
    public class PlayerAssets {
        private readonly Resources availableResources;
        private readonly Resources outputResources;
        private readonly JsonElement costUpdate;
        private readonly int handSize;
        private readonly int librarySize;
        private readonly int graveyardSize;
        private readonly List<JsonElement> ruleUpdates = new List<JsonElement>();

        public PlayerAssets(Player p) {
            availableResources = p.resourcesAvailable;
            outputResources = p.resourcesOutput;
            handSize = p.hand.Count;
            librarySize = p.library.Count;
            graveyardSize = p.graveyard.Count;

            Dictionary<string, object> update = new CallersBane.Gameplay.PlayerAssets(p.Core).ToWire();
            object obj;
            // costUpdate is optional, and a missing or null entry leaves the field null.
            costUpdate = update.TryGetValue("costUpdate", out obj) && obj != null ? JsonMessageEncoder.ToTree(obj) : null;

            // ruleUpdates is required: a missing key throws KeyNotFoundException, and the value
            // must be a List<object>.
            foreach (object r in (List<object>) update["ruleUpdates"]) {
                ruleUpdates.Add(JsonMessageEncoder.ToTree(r));
            }
        }
    }
}
