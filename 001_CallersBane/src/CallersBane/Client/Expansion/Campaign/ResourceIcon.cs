/*
 * Matches a faction name to its resource type, ignoring case, and loads that type's battle gem or
 * emblem texture to draw scaled to fit; an unknown name or a non-resource type gives null and
 * nothing is drawn.
 */
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign {
    // A faction's own token from its name.
    // Neutral has no token and is never asked for one.
    public static class ResourceIcon {
        public static ResourceType? Of(string faction) {
            // A null name becomes empty and falls to the default null; the invariant upper-casing
            // lets "growth" or "Growth" match regardless of culture.
            switch ((faction ?? "").ToUpperInvariant()) {
                case "GROWTH": return ResourceType.GROWTH;
                case "ORDER":  return ResourceType.ORDER;
                case "ENERGY": return ResourceType.ENERGY;
                case "DECAY":  return ResourceType.DECAY;
                default: return null;
            }
        }

        // The faction's battle gem.
        public static Texture Gem(ResourceType? type) {
            return type != null && type.Value.isResource()
                ? ResourceManager.LoadTexture(type.Value.battleIconFilename()) : null;
        }
        public static void DrawGem(Rect rect, ResourceType? type) { Draw(rect, Gem(type)); }

        // The faction's own emblem.
        public static void DrawEmblem(Rect rect, ResourceType? type) {
            Draw(rect, type != null && type.Value.isResource()
                ? ResourceManager.LoadTexture(type.Value.guiIconFilename()) : null);
        }

        static void Draw(Rect rect, Texture texture) {
            // A null texture is skipped, so DrawGem and DrawEmblem draw nothing rather than fail.
            if (texture != null) GUI.DrawTexture(rect, texture, ScaleMode.ScaleToFit);
        }
    }
}
