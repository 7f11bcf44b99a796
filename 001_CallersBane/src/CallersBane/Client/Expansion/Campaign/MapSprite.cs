using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign {
    // One picture resting on the map: which picture, where in world space, how wide, how
    // far to show through, whether to mirror it so it heads the other way, how far it is
    // lifted, and which hex it belongs to.
    public sealed class MapSprite {
        /// <summary>
        /// Lift doubles as the walking bob and wisp offset; Flies treats 0.5 or more as airborne.
        /// </summary>
        public MapSprite(string picture, Vector2 at, float size, float alpha, bool mirror = false,
            float lift = 0f, HexCell cell = default(HexCell)) {
            Picture = picture; At = at; Size = size; Alpha = alpha; Mirror = mirror; Lift = lift; Cell = cell;
        }
        public string Picture { get; }
        public Vector2 At { get; }
        public float Size { get; }
        public float Alpha { get; }
        public bool Mirror { get; }
        public float Lift { get; }
        public HexCell Cell { get; }
    }
}
