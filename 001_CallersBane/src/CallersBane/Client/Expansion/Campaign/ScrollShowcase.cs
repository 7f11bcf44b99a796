/*
 * Shows a set of cards at given screen rects. Each card is rendered by a CardOverlay with its own
 * 512×512 render texture, and a card can play rarity-based appear effects. Show is meant to be
 * called every repaint. When the id list changes, it tears down the old overlays and builds new
 * ones. It hands the cards to the overlays only after a frame has passed since they were created.
 * Appear requests are queued and played by a later Show once the cards are up. Release destroys
 * the holder objects and textures and resets the state, so the next Show builds everything again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// The wares and rewards a screen shows as real cards: card art out of an offscreen camera,
    /// then the Store's buy effects when a card appears.
    /// </summary>
    internal sealed class ScrollShowcase
    {
        private const int GuiDepth = 20;
        private const string CameraName = "CardCamera";
        private const string AppearShader = "Scrolls/StoreEffect/Unlit/Transparent";

        private readonly int depth;
        private readonly List<CardOverlay> overlays = new List<CardOverlay>();
        private readonly List<RenderTexture> textures = new List<RenderTexture>();
        private readonly HashSet<int> appearing = new HashSet<int>();
        /// <summary>
        /// Holds a copy of the ids the overlays were built for; null means nothing is built.
        /// </summary>
        private int[] showing;
        /// <summary>
        /// Records the frame the overlays were created on, so the cards are handed over only after
        /// a further frame has passed.
        /// </summary>
        private int createdFrame;
        private bool shown;

        public ScrollShowcase(int depth = GuiDepth)
        {
            this.depth = depth;
        }

        /// <summary>Draw these scrolls where <paramref name="cards"/> are; when not
        /// <paramref name="visible"/>, the overlays are moved off screen.</summary>
        public void Show(int[] typeIds, Rect[] cards, bool visible)
        {
            if (showing == null || !Same(showing, typeIds))
            {
                Release();
                // Cloned so that later changes to the caller's array can't make a different list
                // compare as the same.
                showing = (int[])typeIds.Clone();
                createdFrame = Time.frameCount;
                for (int i = 0; i < typeIds.Length; i++)
                {
                    var holder = new GameObject("Road scroll " + i);
                    // Every holder gets its own position far from the origin, 200 units apart.
                    holder.transform.position = new Vector3(5000 + i * 200, 5000, 0);
                    var texture = new RenderTexture(512, 512, 24);
                    var overlay = holder.AddComponent<CardOverlay>();
                    // cards must have at least as many rects as there are type ids.
                    overlay.Init(texture, Square(cards[i]), depth);
                    overlay.SetHideOverlayOnClick(false);
                    overlays.Add(overlay);
                    textures.Add(texture);
                }
            }
            // The rects are applied on every call. When the showcase is hidden, each overlay moves
            // to a 10×10 rect far off screen and keeps its content.
            for (int i = 0; i < overlays.Count; i++) overlays[i].SetSquareRect(visible ? Square(cards[i]) : new Rect(-10000, -10000, 10, 10));
            // Runs once per build, when frameCount is at least createdFrame + 2. It resets each
            // overlay's camera child to its holder, then shows cards numbered from 1. An id with
            // no known type leaves its overlay empty.
            if (!shown && Time.frameCount > createdFrame + 1)
            {
                shown = true;
                for (int i = 0; i < overlays.Count; i++)
                {
                    var camera = overlays[i].transform.Find(CameraName);
                    if (camera != null) camera.localPosition = Vector3.zero;
                    var type = CardFace.Type(showing[i]);
                    if (type != null) overlays[i].Show(new Card(i + 1, type));
                }
            }
            // An Appear request made before the cards are shown stays queued until a Show call
            // after they are.
            if (shown && appearing.Count > 0)
            {
                foreach (int index in appearing) PlayAppear(index);
                appearing.Clear();
            }
        }

        public void Appear(int index)
        {
            // Indices out of range are dropped, and repeated requests for the same card collapse
            // into one.
            if (showing != null && index >= 0 && index < showing.Length) appearing.Add(index);
        }

        public void Fade(int index, float alpha)
        {
            // Alpha is clamped to 0–1. An index with no overlay or no card view is ignored.
            CardView view = index >= 0 && index < overlays.Count && overlays[index] != null ? overlays[index].GetCardView() : null;
            if (view != null) view.setTransparency(Mathf.Clamp01(alpha));
        }

        private void PlayAppear(int index)
        {
            var type = index < showing.Length ? CardFace.Type(showing[index]) : null;
            CardView view = index < overlays.Count && overlays[index] != null ? overlays[index].GetCardView() : null;
            if (type == null || view == null) return;
            // A rarer card gets a louder appear.
            string[] effects = type.rarity >= 2
                ? new[] { "Scroll_appear_3a_appear", "Scroll_appear_3b_rimshine" }
                : type.rarity == 1
                    ? new[] { "Scroll_appear_2a_appear", "Scroll_appear_1_2b_rimshine" }
                    : new[] { "Scroll_appear_1a_appear", "Scroll_appear_1_2b_rimshine" };
            foreach (string effect in effects)
            {
                // Every effect gets a new object parented beside the card view, offset slightly
                // and placed on the in-front-of-UI layer.
                var player = new GameObject("BuyEffect_").AddComponent<UnityEngine.MeshRenderer>().gameObject.AddComponent<EffectPlayer>();
                player.setMaterialToUse(new Material(ResourceManager.LoadShader(AppearShader)));
                player.init("BuyEffect/" + effect, 1, DefaultIEffectCallback.instance(), 94000,
                    new Vector3(0.17f, 0.1066f, 0.5f), false, string.Empty, 0);
                player.getAnimPlayer().waitForUpdate();
                player.transform.parent = view.transform.parent;
                player.transform.localPosition = new Vector3(0.025f, 0.05f, 1f);
                player.layer = Layers.InFrontOfUI;
            }
        }

        public void Release()
        {
            // Overlays and textures that are already destroyed are skipped. Each texture is
            // released before it is destroyed.
            foreach (var overlay in overlays) if (overlay != null) Object.Destroy(overlay.gameObject);
            foreach (var texture in textures) if (texture != null) { texture.Release(); Object.Destroy(texture); }
            overlays.Clear();
            textures.Clear();
            appearing.Clear();
            showing = null;
            shown = false;
        }

        /// A square about the card's centre, a little taller than the card.
        private static Rect Square(Rect card)
        {
            // The card takes up 90% of the square's height. For example, a card 180 px tall gets a
            // 200 px square with the same centre.
            float side = card.height / 0.9f;
            return new Rect(card.center.x - side / 2, card.center.y - side / 2, side, side);
        }

        private static bool Same(int[] a, int[] b)
        {
            // Two id lists are the same only if they have the same length and the same ids in the
            // same order.
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }
    }
}
