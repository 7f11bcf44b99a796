/*
 * builds two objects under a parent: an outer node that callers move and scale through Place, and
 * an inner quad with a fixed sprite rotation and 0.01 scale that holds the mesh filter and
 * renderer, so placing the node leaves the sprite's orientation as it is.
 */
using CallersBane.Gameplay.Client;
using CallersBane.Gameplay.Client.Art;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CallersBane.Gameplay.UnityView {
    //one sprite quad: its own renderer so its material (tint, render queue) is its own
    public sealed class SpriteNode {
        public readonly Transform Node;
        public readonly MeshFilter Filter;
        public readonly MeshRenderer Renderer;

        public SpriteNode(Transform parent, string name) {
            var node = new GameObject(name);
            Node = node.transform;
            Node.parent = parent;
            Node.localPosition = Vector3.zero;
            Node.localRotation = Quaternion.identity;
            Node.localScale = Vector3.one;
            var quad = new GameObject(name + " sprite");
            quad.transform.parent = Node;
            quad.transform.localPosition = Vector3.zero;
            quad.transform.localRotation = Quaternion.Euler(UnitArt.SpriteEuler.X, UnitArt.SpriteEuler.Y, UnitArt.SpriteEuler.Z);
            // at 0.01 scale a mesh coordinate of 100 spans one unit of the node's space.
            quad.transform.localScale = Vector3.one * 0.01f;
            Filter = quad.AddComponent<MeshFilter>();
            Renderer = quad.AddComponent<MeshRenderer>();
            Renderer.receiveShadows = false;
        }

        public void Place(Vector3 localOffset, Vector3 scale) {
            Node.localPosition = localOffset;
            Node.localScale = scale;
        }

        public void Show(Mesh mesh, Material material) {
            Filter.sharedMesh = mesh;
            // the mesh is shared, not copied; the material is only reassigned when it differs, and
            // a null mesh leaves the renderer off.
            if (material != null && Renderer.sharedMaterial != material) { Renderer.sharedMaterial = material; }
            Renderer.enabled = mesh != null;
        }

        /// <summary>
        /// mesh and material stay assigned, so a later Show with the same mesh only turns the
        /// renderer back on.
        /// </summary>
        public void Hide() { Renderer.enabled = false; }

        public static Vector3 V(Vec3 v) { return new Vector3(v.X, v.Y, v.Z); }
    }
}
