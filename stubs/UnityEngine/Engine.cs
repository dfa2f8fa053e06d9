// The player loop that a Unity player runs, and the control surface the host and tests drive it through.
// Frame(dt): Time advances; awaits of earlier frames resume (main-thread context); Start for live components not yet started; Update; coroutines
// (null, WaitForSeconds, custom/async waits); LateUpdate; WaitForEndOfFrame coroutines; then Destroy(obj) and
// expired Destroy(obj, t) take effect. Messages are found by reflection (private too); exceptions are logged
// through Debug.LogException and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Transform> RootTransforms = new List<Transform>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(Object obj, float at)> timedDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Set by Application.Quit; the host stops when it sees it.</summary>
        public static bool QuitRequested;

        // As in Unity, an await begun in a frame resumes on the main thread, early in a later frame. A new scene
        // gets a new context, so the work awaited by the last one never resumes.
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback callback, object state)> posted = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (posted) posted.Enqueue((d, state)); }
            internal void Run()
            {
                for (int n = Count(); n > 0; n--)
                {
                    (SendOrPostCallback callback, object state) work;
                    lock (posted) work = posted.Dequeue();
                    try { work.callback(work.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            int Count() { lock (posted) return posted.Count; }
        }
        static MainThreadContext context = new MainThreadContext();

        // ---- control surface ----
        public static void Reset()
        {
            for (int pass = 0; pass < 5 && objects.Count > 0; pass++)
                foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform.parentInternal == null) DestroyNow(g);
            foreach (var g in objects) g.destroyed = true;
            objects.Clear(); RootTransforms.Clear(); behaviours.Clear(); coroutines.Clear();
            context = new MainThreadContext();
            Time.ResetClock(); Input.ResetState(); Resources.Clear(); PlayerPrefs.ResetMemory();
            Screen.ResetState(); Cursor.visible = true; Cursor.lockState = CursorLockMode.None; AudioListener.volume = 1f;
            Application.isFocused = true;
            QuitRequested = false;
        }

        public static void Frame(float deltaTime)
        {
            var outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                Time.Advance(deltaTime);
                Input.BeginFrame();
                context.Run();
                RunStarts();
                foreach (var b in behaviours.ToArray()) if (b.live && b.started && !b.destroyed) Call(b, "Update");
                RunCoroutines(false);
                foreach (var b in behaviours.ToArray()) if (b.live && b.started && !b.destroyed) Call(b, "LateUpdate");
                RunCoroutines(true);
                ProcessDestroys();
            }
            finally { SynchronizationContext.SetSynchronizationContext(outer); }
        }
        public static void RunFrames(int n, float dt = 1f / 60f) { for (int i = 0; i < n && !QuitRequested; i++) Frame(dt); }
        public static void RunFor(float seconds, float dt = 1f / 60f)
        {
            int n = (int)Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < n && !QuitRequested; i++) Frame(dt);
        }
        public static void PressKey(KeyCode key) => Input.Press(key);
        public static void TypeText(string text) => Input.TypeText(text);
        public static void SetKey(KeyCode key, bool held) => Input.SetHeld(key, held);
        public static void SetMouse(Vector3 screenPos) => Input.mousePositionInternal = screenPos;
        public static void SetMouseButton(int button, bool held) => Input.SetHeld(KeyCode.Mouse0 + button, held);
        /// <summary>A click: the button goes down next frame and up the frame after.</summary>
        public static void Click(Vector3 screenPos, int button = 0) { SetMouse(screenPos); Input.Press(KeyCode.Mouse0 + button); }

        /// <summary>Scene root GameObjects in sibling order (prefab assets excluded).</summary>
        public static GameObject[] RootObjects() => RootTransforms.Where(t => !t.destroyed).Select(t => t.gameObject).ToArray();
        /// <summary>Every live GameObject, scene and prefab assets alike.</summary>
        public static IEnumerable<GameObject> AllObjects => objects.Where(g => !g.destroyed).ToArray();
        /// <summary>Makes a GameObject a prefab asset: out of the scene (no messages, not found by Find), cloned by Instantiate as an active object if its activeSelf is true.</summary>
        public static GameObject MarkAsPrefab(GameObject g)
        {
            if (!Object.Alive(g) || g.isAsset) return g;
            if (g.transform.parentInternal != null) g.transform.SetParent(null, true);
            bool before = g.activeInHierarchy;
            g.isAsset = true;
            RemoveRoot(g);
            OnHierarchyActiveChanged(g, before);
            return g;
        }
        /// <summary>Sends OnApplicationQuit to every live behaviour (the host calls it before it exits).</summary>
        public static void ApplicationQuit() { foreach (var b in behaviours.ToArray()) if (!b.destroyed) Call(b, "OnApplicationQuit"); PlayerPrefs.SaveIfLoaded(); }

        // ---- registry ----
        internal static void Register(GameObject g) { objects.Add(g); RootTransforms.Add(g.transform); }
        internal static void RemoveRoot(GameObject g) => RootTransforms.Remove(g.transform);
        internal static void AddRoot(GameObject g) { if (!g.isAsset && !RootTransforms.Contains(g.transform)) RootTransforms.Add(g.transform); }
        internal static IEnumerable<GameObject> AllGameObjects()
        {
            var list = new List<GameObject>();
            void Walk(Transform t) { list.Add(t.gameObject); foreach (var c in t.children) Walk(c); }
            foreach (var r in RootTransforms.ToArray()) if (!r.destroyed) Walk(r);
            return list;
        }
        internal static IEnumerable<T> LiveBehaviours<T>() where T : Behaviour =>
            behaviours.OfType<T>().Where(b => b.live && !b.destroyed).ToArray();
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var g in AllGameObjects())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
        internal static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                bool rooted = name.StartsWith("/");
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                var starts = rooted ? RootTransforms.Select(t => t.gameObject) : AllGameObjects();
                foreach (var s in starts)
                {
                    if (s.name != parts[0]) continue;
                    var t = parts.Length > 1 ? s.transform.Find(parts[1]) : s.transform;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        internal static bool NeedsRect(Type t)
        {
            for (; t != null && t != typeof(Component); t = t.BaseType)
                if (t.Namespace == "UnityEngine.UI" || t.Name == "Canvas" || t.Name == "CanvasRenderer" || t.Name == "CanvasGroup") return true;
            return false;
        }
        internal static void MakeRect(GameObject g)
        {
            var old = g.transform;
            var rt = new RectTransform { gameObject = g };
            rt.parentInternal = old.parentInternal;
            var sib = old.parentInternal != null ? old.parentInternal.children : (RootTransforms.Contains(old) ? RootTransforms : null);
            if (sib != null) sib[sib.IndexOf(old)] = rt;
            rt.localPosition = old.localPosition; rt.m_LocalRotation = old.m_LocalRotation; rt.m_LocalScale = old.m_LocalScale;
            foreach (var c in old.children) { c.parentInternal = rt; rt.children.Add(c); }
            old.children.Clear();
            g.components[0] = rt;
            old.destroyed = true;
        }

        // ---- lifecycle ----
        internal static void OnComponentAdded(Component c)
        {
            if (!(c is Behaviour b)) return;
            behaviours.Add(b);
            if (c.gameObject.activeInHierarchy) { Awake(b); RefreshEnabled(b); }
        }
        static void Awake(Behaviour b) { b.awoken = true; Call(b, "Awake"); }
        internal static void RefreshEnabled(Behaviour b)
        {
            bool should = b.m_Enabled && b.awoken && !b.destroyed && b.gameObject.activeInHierarchy;
            if (should && !b.live) { b.live = true; Call(b, "OnEnable"); }
            else if (!should && b.live) { b.live = false; Call(b, "OnDisable"); }
        }
        internal static void OnHierarchyActiveChanged(GameObject g, bool before)
        {
            bool after = g.activeInHierarchy;
            if (before == after) return;
            if (after) Activate(g); else Deactivate(g);
        }
        static void Activate(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.components.ToArray())
                if (c is Behaviour b && !b.destroyed && g.activeInHierarchy)
                {
                    if (!b.awoken) Awake(b);
                    RefreshEnabled(b);
                }
            foreach (var ch in g.transform.children.ToArray()) if (ch.gameObject.m_ActiveSelf) Activate(ch.gameObject);
        }
        static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
                if (c is Behaviour b && !b.destroyed)
                {
                    RefreshEnabled(b);
                    if (b is MonoBehaviour mb) StopAllCoroutines(mb);
                }
            foreach (var ch in g.transform.children.ToArray()) if (ch.gameObject.m_ActiveSelf) Deactivate(ch.gameObject);
        }
        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = behaviours.Where(b => b.live && !b.started && !b.destroyed).ToArray();
                if (pending.Length == 0) return;
                foreach (var b in pending)
                {
                    if (b.started || !b.live || b.destroyed) continue;
                    b.started = true;
                    Call(b, "Start");
                }
            }
        }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out var mi)) return mi;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (mi != null) break;
            }
            return messageCache[(type, name)] = mi;
        }
        static void Call(Behaviour b, string name)
        {
            var mi = FindMessage(b.GetType(), name);
            if (mi == null) return;
            try
            {
                var r = mi.Invoke(b, null);
                // Any message that returns an IEnumerator runs as a coroutine here. Unity accepts
                // that for Start but reports an error for a coroutine Update or LateUpdate instead
                // of running it.
                if (r is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, b); }
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) { timedDestroys.Add((obj, Time.time + t)); return; }
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            destroyQueue.Add(obj);
        }
        static void ProcessDestroys()
        {
            foreach (var td in timedDestroys.ToArray())
                if (td.at <= Time.time + 1e-5f) { timedDestroys.Remove(td); ScheduleDestroy(td.obj, 0f); }
            for (int guard = 0; destroyQueue.Count > 0 && guard < 100; guard++)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }
        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject g) DestroyGameObject(g);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (obj is Component c)
            {
                if (c is Behaviour b) EndBehaviour(b);
                c.destroyed = true;
                c.gameObject?.components.Remove(c);
            }
            else obj.destroyed = true;
        }
        static void EndBehaviour(Behaviour b)
        {
            if (b.live) { b.live = false; Call(b, "OnDisable"); }
            if (b.awoken) Call(b, "OnDestroy");
            b.destroyed = true;
            behaviours.Remove(b);
        }
        static void DestroyGameObject(GameObject g)
        {
            var all = new List<GameObject>();
            void Walk(Transform t) { all.Add(t.gameObject); foreach (var c in t.children) Walk(c); }
            Walk(g.transform);
            foreach (var o in all)
                foreach (var c in o.components.ToArray())
                    if (c is Behaviour b && b.live) { b.live = false; Call(b, "OnDisable"); }
            foreach (var o in all)
            {
                foreach (var c in o.components.ToArray())
                {
                    if (c is Behaviour b && !b.destroyed) EndBehaviour(b);
                    c.destroyed = true;
                }
                o.destroyed = true;
                objects.Remove(o);
            }
            var tr = g.transform;
            if (tr.parentInternal != null) tr.parentInternal.children.Remove(tr); else RemoveRoot(g);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (!Object.Alive(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner?.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }
        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (var c in coroutines.ToArray())
                if (c.owner == owner && ((co != null && c == co) || (routine != null && c.routine == routine))) Finish(c, false);
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.ToArray()) if (ReferenceEquals(c.owner, owner)) Finish(c, false);
        }
        static void Finish(Coroutine co, bool completed)
        {
            if (co.done) return;
            co.done = true;
            coroutines.Remove(co);
            if (!completed) return;
            foreach (var w in coroutines.ToArray()) if (!w.done && ReferenceEquals(w.waitFor, co)) Step(w);
        }
        static void Step(Coroutine co)
        {
            co.waitFor = null; co.ready = null; co.endOfFrame = false;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.owner); Finish(co, false); return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co, true); return; }
                    continue;
                }
                var y = top.Current;
                int f = Time.frameCount;
                switch (y)
                {
                    case CustomYieldInstruction cy:
                        bool wait;
                        try { wait = cy.keepWaiting; } catch (Exception e) { Debug.LogException(e, co.owner); Finish(co, false); return; }
                        if (!wait) continue;
                        co.minFrame = f + 1; co.ready = () => !cy.keepWaiting; return;
                    case IEnumerator e:
                        co.stack.Push(e); continue;
                    case Coroutine c:
                        if (c.done) continue;
                        co.waitFor = c; co.minFrame = int.MaxValue; return;
                    case WaitForSeconds ws:
                        float until = Time.time + ws.m_Seconds;
                        co.minFrame = f + 1; co.ready = () => Time.time >= until - 1e-5f; return;
                    case WaitForEndOfFrame _:
                        co.minFrame = f; co.endOfFrame = true; return;
                    case AsyncOperation op:
                        co.minFrame = f + 1; co.ready = () => op.isDone; return;
                    default:
                        co.minFrame = f + 1; return;
                }
            }
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.endOfFrame != endOfFrame || Time.frameCount < co.minFrame) continue;
                if (co.waitFor != null) continue;
                bool ready;
                try { ready = co.ready == null || co.ready(); }
                catch (Exception e) { Debug.LogException(e, co.owner); Finish(co, false); continue; }
                if (ready) Step(co);
            }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This follows the step passed to Frame, not the wall clock, so it moves only when frames
        /// run, unlike Unity's realtimeSinceStartup. WaitForSecondsRealtime therefore also counts
        /// frame steps here.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; unscaledTime += dt;
            // deltaTime is the given step times timeScale with no clamp, unlike Unity, which caps
            // it at Time.maximumDeltaTime. For example, a 1-second step at timeScale 1 gives
            // deltaTime 1 here, where Unity's default cap would give about 0.333.
            deltaTime = dt * timeScale; time += deltaTime;
            frameCount++;
        }
        internal static void ResetClock() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0f; frameCount = 0; timeScale = 1f; }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, endOfFrame;
        internal int minFrame;
        internal object waitFor;
        internal Func<bool> ready;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until - 1e-5f) return true;
                until = -1f; return false;
            }
        }
        public override void Reset() => until = -1f;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> p; public WaitUntil(Func<bool> predicate) { p = predicate; }
        public override bool keepWaiting => !p();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> p; public WaitWhile(Func<bool> predicate) { p = predicate; }
        public override bool keepWaiting => p();
    }
    /// <summary>An operation a coroutine can wait on; the coroutine polls isDone each frame.</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only isDone exists here, and only subclasses set it. Unity's AsyncOperation also has
        /// progress, priority, allowSceneActivation and a completed event, which this stub lacks.
        /// </summary>
        bool m_Done;
        public virtual bool isDone { get => m_Done; protected set => m_Done = value; }
    }
}
