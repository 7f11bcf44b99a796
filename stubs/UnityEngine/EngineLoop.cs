// Stand-in for the game engine (UnityEngine): the engine is not on these machines. EngineLoop is the stand-in's own
// class, not an engine type: it does the engine's part for whoever hosts the scripts. It runs frames (the per-frame
// calls on every live MonoBehaviour in creation order, coroutines, time) and feeds them input that the caller injects:
// clicks by button label or screen position, text for text fields, keys and raw GUI events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>The time that Frame() moves the clock on by (seconds).</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>Exceptions thrown by scripts during frames; as in the engine they are logged and the frame goes on.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        static readonly List<Component> live = new List<Component>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly List<Event> events = new List<Event>();
        static readonly List<string> labels = new List<string>();
        static readonly List<(Vector2? at, string text)> texts = new List<(Vector2?, string)>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static Vector2 mouse;
        static bool inFrame;

        /// <summary>A new game object of the given name holding a new T (Awake runs now, Start at the next frame).</summary>
        public static T Create<T>(string name = null) where T : MonoBehaviour => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Frame(FrameTime);
        }

        /// <summary>Runs frames until done() holds (checked before each frame); false if maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Frame(FrameTime);
            }
            return done();
        }

        public static void Frame() => Frame(FrameTime);

        /// <summary>
        /// One frame: the clock moves on by deltaTime; Start for scripts not yet started; Update; coroutines whose wait is
        /// over; LateUpdate; then OnGUI once for each injected event and once for Repaint. Input events go to lower
        /// GUI.depth first, Repaint to higher depth first. Objects destroyed during a step go after that step.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            inFrame = true;
            try
            {
                Time.Advance(deltaTime);
                down.Clear();
                down.UnionWith(pressed);
                pressed.Clear();
                foreach (var b in behaviours.ToArray())
                    if (Runs(b) && !b.started) { b.started = true; Call(b, "Start"); }
                Flush();
                Each("Update");
                foreach (var r in routines.ToArray()) if (r.owner.destroyed || r.Ready()) Step(r);
                Flush();
                Each("LateUpdate");
                var queued = new List<Event>(events) { new Event { type = EventType.Repaint } };
                events.Clear();
                foreach (var e in queued)
                {
                    bool input = e.type != EventType.Repaint;
                    if (input && e.type != EventType.KeyDown) mouse = e.screenPosition; else e.screenPosition = mouse;
                    var order = behaviours.FindAll(b => b.started);
                    order.Sort((a, b) => input ? a.guiDepth.CompareTo(b.guiDepth) : b.guiDepth.CompareTo(a.guiDepth));
                    foreach (var b in order)
                    {
                        if (!Runs(b) || Message(b.GetType(), "OnGUI") is null) continue;
                        GUI.Begin(e, b.guiDepth);
                        try { Call(b, "OnGUI"); } finally { b.guiDepth = GUI.depth; GUI.End(); }
                    }
                    Flush();
                }
            }
            finally
            {
                inFrame = false;
                Flush();
            }
        }

        /// <summary>The next GUI.Button drawn with this label (string or GUIContent text) reports a click.</summary>
        public static void Click(string label) => labels.Add(label);

        /// <summary>Unused label clicks.</summary>
        public static int PendingClicks => labels.Count;

        /// <summary>A left click at a screen point (origin top left): MouseDown then MouseUp at the next frame.</summary>
        public static void ClickAt(float x, float y)
        {
            Send(new Event { type = EventType.MouseDown, mousePosition = new Vector2(x, y) });
            Send(new Event { type = EventType.MouseUp, mousePosition = new Vector2(x, y) });
        }

        /// <summary>The next GUI.TextField returns this text.</summary>
        public static void EnterText(string text) => texts.Add((null, text));

        /// <summary>The next GUI.TextField over this screen point returns this text.</summary>
        public static void EnterTextAt(float x, float y, string text) => texts.Add((new Vector2(x, y), text));

        /// <summary>The key goes down at the next frame: Input.GetKeyDown for that frame, and a KeyDown event.</summary>
        public static void PressKey(KeyCode key)
        {
            pressed.Add(key);
            Send(new Event { type = EventType.KeyDown, keyCode = key });
        }

        /// <summary>Holds a key down (Input.GetKey) until it is let go.</summary>
        public static void HoldKey(KeyCode key, bool isHeld)
        {
            if (isHeld) held.Add(key); else held.Remove(key);
        }

        internal static bool IsHeld(KeyCode key) => held.Contains(key) || down.Contains(key);

        /// <summary>Queues any GUI event (mouse position in screen points) for the OnGUI calls of the next frame.</summary>
        public static void Send(Event e) => events.Add(e);

        /// <summary>Destroys every live object, drops injected input and coroutines, and starts the clock again.</summary>
        public static void Reset()
        {
            foreach (var c in live.ToArray()) Destroy(c.gameObject);
            Flush();
            routines.Clear();
            events.Clear();
            labels.Clear();
            texts.Clear();
            held.Clear();
            pressed.Clear();
            down.Clear();
            Errors.Clear();
            mouse = Vector2.zero;
            Time.Reset();
        }

        internal static bool TakeLabel(string label)
        {
            int i = labels.IndexOf(label);
            if (i < 0) return false;
            labels.RemoveAt(i);
            return true;
        }

        internal static string TakeText(Rect rect)
        {
            for (int i = 0; i < texts.Count; i++)
            {
                if (texts[i].at is Vector2 at && !GUI.Hits(rect, at)) continue;
                var text = texts[i].text;
                texts.RemoveAt(i);
                return text;
            }
            return null;
        }

        internal static Component Attach(GameObject go, Type type)
        {
            Component c;
            var outer = Component.attaching;
            Component.attaching = go;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException; }
            finally { Component.attaching = outer; }
            go.components.Add(c);
            live.Add(c);
            if (c is MonoBehaviour b)
            {
                behaviours.Add(b);
                Call(b, "Awake");
            }
            return c;
        }

        internal static List<T> Live<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var c in live) if (!c.destroyed && c is T t) found.Add(t);
            return found;
        }

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed || doomed.Contains(obj)) return;
            doomed.Add(obj);
            if (!inFrame) Flush();
        }

        static void Flush()
        {
            while (doomed.Count > 0)
            {
                var o = doomed[0];
                doomed.RemoveAt(0);
                Kill(o);
            }
        }

        static void Kill(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) Kill(child.gameObject);
                foreach (var c in go.components.ToArray()) Remove(c);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
            }
            else if (o is Transform t) Debug.LogError("Destroying a Transform is not allowed; destroy its game object: " + t.name);
            else if (o is Component c) Remove(c);
            else o.destroyed = true;
        }

        static void Remove(Component c)
        {
            if (c is MonoBehaviour b) Call(b, "OnDestroy");
            c.destroyed = true;
            c.gameObject.components.Remove(c);
            live.Remove(c);
            if (c is MonoBehaviour gone) behaviours.Remove(gone);
        }

        static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled;

        static void Each(string message)
        {
            foreach (var b in behaviours.ToArray()) if (Runs(b) && b.started) Call(b, message);
            Flush();
        }

        static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var found)) return found;
            for (var t = type; found is null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return messages[(type, name)] = found;
        }

        /// <summary>Calls the message if the script has it; a Start that returns IEnumerator runs as a coroutine.</summary>
        static void Call(MonoBehaviour b, string name)
        {
            var method = Message(b.GetType(), name);
            if (method is null) return;
            try
            {
                if (method.Invoke(b, null) is IEnumerator routine) StartCoroutine(b, routine);
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogError(e);
        }

        sealed class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public readonly Coroutine handle = new Coroutine();
            public int frame;
            public float wakeAt;
            public Coroutine waitFor;

            public bool Ready() => Time.frameCount > frame && Time.time >= wakeAt && (waitFor is null || waitFor.done);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Routine { owner = owner };
            r.stack.Push(body);
            routines.Add(r);
            Step(r);
            return r.handle;
        }

        /// <summary>Runs the routine to its next wait: null (next frame), WaitForSeconds, another Coroutine, or a nested IEnumerator run in place.</summary>
        static void Step(Routine r)
        {
            while (true)
            {
                if (r.owner.destroyed) { End(r); return; }
                var top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); End(r); return; }
                if (!more)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) { End(r); return; }
                    continue;
                }
                if (top.Current is IEnumerator nested) { r.stack.Push(nested); continue; }
                r.frame = Time.frameCount;
                r.waitFor = top.Current as Coroutine;
                r.wakeAt = top.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
                return;
            }
        }

        static void End(Routine r)
        {
            routines.Remove(r);
            r.handle.done = true;
        }
    }
}
