using System.Collections.Generic;
using CallersBane.Gameplay;

namespace CallersBane.Server.Campaign {
/**
 * The faction an opponent fights for, read off his deck: the resource most of its known scrolls
 * cost. A tie goes to the resource that comes first in the resource order; a deck of no known
 * costed scroll has no faction.
 */
public static class EncounterFaction {
    /** The faction's name as the client reads it, such as "GROWTH", or null. */
    public static string Of(EncounterDef encounter, CardDatabase cards) {
        if (encounter == null || cards == null) {
            return null;
        }
        var counts = new Dictionary<ResourceType, int>();
        foreach (string name in encounter.Deck) {
            ResourceType? color = cards.FindByNameNoThrow(name)?.Color();
            if (color.HasValue) {
                counts.TryGetValue(color.Value, out int n);
                counts[color.Value] = n + 1;
            }
        }
        ResourceType? best = null;
        int bestCount = 0;
        foreach (ResourceType t in ResourceTypes.All) {
            if (counts.TryGetValue(t, out int n) && n > bestCount) {
                best = t;
                bestCount = n;
            }
        }
        return best?.ToString();
    }
}
}
