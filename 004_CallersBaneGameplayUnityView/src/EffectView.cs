/*
 * plays one built-in animation in the scene: Create loads the art, builds a holder object with a
 * SpriteNode and its own material, and hands the description to an AnimPlayer with this view as
 * its callback. each LateUpdate advances the player and shows the current frame's mesh; when the
 * animation ends the view hands it to onDone, restarts it or destroys its object, and OnDestroy
 * frees the material.
 */
using System;
using CallersBane.Gameplay.Client.Art;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CallersBane.Gameplay.UnityView {
    public sealed class EffectView : MonoBehaviour, AnimPlayer.ICallback {
        readonly AnimPlayer player = new AnimPlayer();
        LoadedArt art;
        Material material;
        SpriteNode node;
        Vector3 baseScale;
        int directionMod;
        bool loop;
        Func<EffectView, bool> onDone;

        public string EffectName = "unnamed";
        public string Asset { get; private set; }
        public AnimPlayer Player { get { return player; } }

        //plays the built-in animation streamingassets/builtin/<name>.zip; null when it can't be loaded
        public static EffectView Create(string asset, Vector3 position, Vector3 eulerAngles, int directionMod, Vector3 baseScale, int originalRenderQueue, bool loop = false, string name = "unnamed", int animId = 0, Func<EffectView, bool> onDone = null) {
            var loaded = ArtLibrary.Builtin(asset);
            if (loaded == null) { return null; }
            var holder = new GameObject("effect " + asset);
            holder.transform.position = position;
            holder.transform.eulerAngles = eulerAngles;
            var view = holder.AddComponent<EffectView>();
            view.Asset = asset;
            view.EffectName = name;
            view.art = loaded;
            view.baseScale = baseScale;
            view.directionMod = directionMod;
            view.loop = loop;
            view.onDone = onDone;
            view.material = ArtLibrary.NewMaterial(loaded.Texture, originalRenderQueue, Color.white);
            view.node = new SpriteNode(holder.transform, "anim");
            view.player.SetDescription(loaded.Description, view);
            view.player.SetAnimationId(animId < 0 ? 0 : animId);
            // Played is raised only after art, material and player are set up, so listeners get a
            // ready view.
            if (EffectView.Played != null) {
                EffectView.Played(view);
            }
            return view;
        }
        public static event Action<EffectView> Played;


        //SetFrame(-fps*seconds): the animation starts that many seconds later
        public EffectView StartInSeconds(float s) {
            if (player.Animation != null) {
                // with 30 fps and s = 0.5 the frame becomes -15, so fifteen frames pass before
                // frame 0; without an animation nothing changes.
                player.SetFrame(-player.Animation.Clip.Fps * s);
            }
            return this;
        }


        void LateUpdate() {
            player.UpdateOnly(Time.deltaTime);
            // advancing can call AnimationDone, which may destroy this object; Unity's equality
            // makes a destroyed component compare equal to null.
            if (this == null || node == null) { return; }
            // directionMod multiplies only x, so -1 mirrors the sprite: baseScale (1, 1, 1)
            // becomes (-1, 1, 1).
            node.Place(Vector3.zero, new Vector3(directionMod * baseScale.x, baseScale.y, baseScale.z));
            var frame = player.CurrentMesh;
            if (frame == null) { node.Hide(); return; }
            node.Show(art.MeshFor(frame), material);
        }

        public void AnimationDone(AnimPlayer player) {
            //an onDone that returns true takes over; otherwise the effect loops or is removed
            if (onDone != null && onDone(this)) { return; }
            // looping sets LastAnimationId again; destroying the holder also removes the node and
            // runs OnDestroy.
            if (loop) { this.player.SetAnimationId(this.player.LastAnimationId); } else { Destroy(gameObject); }
        }


        public event Action<EffectView, AnimLocator> LocatorPosted;
        public void Locator(AnimPlayer player, AnimLocator locator) {
            if (LocatorPosted != null) {
                LocatorPosted(this, locator);
            }
        }

        void OnDestroy() {
            // the material was made for this effect by NewMaterial, while mesh and texture belong
            // to the shared LoadedArt and are left alone.
            if (material != null) { Object.Destroy(material); }
        }
    }
}
