// Stand-in for the game engine (UnityEngine): the engine is not on these machines. Objects, game objects and their
// components, as far as the scripts call them; nothing is rendered. EngineLoop (EngineLoop.cs) runs their frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of everything the engine owns. A destroyed object compares equal to null, as in the engine.</summary>
    public class Object
    {
        internal bool destroyed;
        string objectName = string.Empty;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>Destroys the object after the current frame step (at once between frames).</summary>
        public static void Destroy(Object obj) => EngineLoop.Destroy(obj);

        /// <summary>The live components of type T, in creation order.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => EngineLoop.Live<T>().ToArray();

        static bool Gone(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is null ? destroyed : other is Object o && this == o;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";
    }

    public enum FindObjectsSortMode { None }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        readonly Transform root;

        public GameObject(string name)
        {
            this.name = name;
            root = (Transform)EngineLoop.Attach(this, typeof(Transform));
        }

        public Transform transform => root;
        public int layer { get; set; }
        internal string tag { get; set; } = "Untagged";

        /// <summary>Adds a new component; a MonoBehaviour gets its Awake at once and its Start before its first Update.</summary>
        public T AddComponent<T>() where T : Component => (T)EngineLoop.Attach(this, typeof(T));

        public Component AddComponent(Type componentType) => EngineLoop.Attach(this, componentType);

        public T GetComponent<T>()
        {
            foreach (var c in components) if (!c.destroyed && c is T found) return found;
            return default;
        }

        /// <summary>The first T on this object or, depth first, on its children.</summary>
        public T GetComponentInChildren<T>()
        {
            var found = GetComponent<T>();
            if (found != null) return found;
            foreach (var child in root.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        [ThreadStatic] internal static GameObject attaching;
        readonly GameObject owner;

        public Component() { owner = attaching; }

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public override string name { get => owner?.name; set { if (owner is not null) owner.name = value; } }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>
    /// A script. EngineLoop calls its Awake, Start, Update, LateUpdate, OnGUI and OnDestroy by name, private ones too.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal int guiDepth;

        /// <summary>Runs the routine up to its first yield now, then on from frame to frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
    }

    /// <summary>A running routine; a routine may yield it to wait for its end.</summary>
    public sealed class Coroutine
    {
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Position, rotation and scale, each relative to the parent.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform up;
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Vector3 position
        {
            get => up is null ? localPos : up.TransformPoint(localPos);
            set => localPos = up is null ? value : up.InverseTransformPoint(value);
        }

        internal Quaternion rotation
        {
            get => up is null ? localRot : Quaternion.Mul(up.rotation, localRot);
            set => localRot = up is null ? value : Quaternion.Mul(Quaternion.Inverse(up.rotation), value);
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Transform parent { get => up; set => SetParent(value, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            up?.children.Remove(this);
            up = parent;
            parent?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        /// <summary>The child of that name; a path "a/b" goes down a level at each name.</summary>
        public Transform Find(string name)
        {
            Transform at = this;
            foreach (var part in name.Split('/'))
            {
                Transform next = null;
                foreach (var child in at.children) if (child.gameObject.name == part) { next = child; break; }
                if (next is null) return null;
                at = next;
            }
            return at;
        }

        /// <summary>Moves along the object's own axes.</summary>
        public void Translate(Vector3 translation) => position += Quaternion.Rotate(rotation, translation);

        internal Vector3 TransformPoint(Vector3 p)
        {
            var q = Quaternion.Rotate(localRot, Vector3.Scale(p, localScl)) + localPos;
            return up is null ? q : up.TransformPoint(q);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = Quaternion.Rotate(Quaternion.Inverse(localRot), (up is null ? p : up.InverseTransformPoint(p)) - localPos);
            return new Vector3(q.x / localScl.x, q.y / localScl.y, q.z / localScl.z);
        }
    }

    public class Renderer : Component
    {
        Material mat;

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;

        /// <summary>The renderer's material; a blank one is made on first use.</summary>
        public Material material { get => mat ??= new Material((Shader)null); set => mat = value; }
        public Material sharedMaterial { get => mat; set => mat = value; }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public enum CameraClearFlags { Solid, SolidColor }

    public sealed class Camera : Behaviour
    {
        /// <summary>The first live, enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in EngineLoop.Live<Camera>()) if (c.enabled && c.tag == "MainCamera") return c;
                return null;
            }
        }

        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
    }

    public enum LightType { Directional }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; }
    }
}
