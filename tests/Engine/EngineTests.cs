/*
 * Checks that the Engine runtime follows Unity's rules for deferred destruction, lifecycle message
 * order, coroutines under game and real time, transform and RectTransform math, Instantiate with
 * reference remapping, camera projection, 3D and 2D raycasts, per-frame input and PlayerPrefs
 * persistence. Probe and Runner write into one static log that tests compare with expected
 * sequences, and Holder carries the fields Instantiate must copy, remap or skip. The test class
 * constructor resets the engine, clears the log and mutes Debug before each test, since xUnit
 * creates a new instance per test. Time moves only through Engine.Frame, RunFor and RunFrames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace EngineTests
{
    /// <summary>
    /// Logs each lifecycle message it receives as objectName.Message, so tests can assert the exact
    /// order.
    /// </summary>
    public class Probe : MonoBehaviour
    {
        /// <summary>
        /// Static and shared by every Probe and Runner; only the test constructor and explicit
        /// Clear calls empty it.
        /// </summary>
        public static readonly List<string> Log = new List<string>();
        void Awake() => Log.Add(name + ".Awake");
        void OnEnable() => Log.Add(name + ".OnEnable");
        void Start() => Log.Add(name + ".Start");
        void Update() => Log.Add(name + ".Update");
        void LateUpdate() => Log.Add(name + ".LateUpdate");
        void OnDisable() => Log.Add(name + ".OnDisable");
        void OnDestroy() => Log.Add(name + ".OnDestroy");
    }

    public class Runner : MonoBehaviour
    {
        public static List<string> Log => Probe.Log;
        /// <summary>
        /// Yields y once, then logs tag; y can be a wait object, or null to resume on the next
        /// frame.
        /// </summary>
        public IEnumerator Wait(object y, string tag) { yield return y; Log.Add(tag); }
        /// <summary>
        /// Never finishes on its own: it logs tag plus a counter before each yield, so only
        /// stopping it from outside ends it.
        /// </summary>
        public IEnumerator Steps(string tag) { for (int i = 0; ; i++) { Log.Add(tag + i); yield return null; } }
        /// <summary>
        /// Yielding a bare IEnumerator runs it as a nested routine, and yielding the Coroutine
        /// returned by StartCoroutine waits until that routine ends.
        /// </summary>
        public IEnumerator Outer()
        {
            Log.Add("outer0");
            yield return Inner();
            Log.Add("outer1");
            yield return StartCoroutine(Wait(new WaitForSeconds(1f), "child"));
            Log.Add("outer2");
        }
        IEnumerator Inner() { yield return new WaitForSeconds(0.5f); Log.Add("inner"); }
        /// <summary>
        /// Throws after its first frame, to check that one failing routine does not stop the
        /// others.
        /// </summary>
        public IEnumerator Throws() { yield return null; throw new System.InvalidOperationException("boom"); }
    }

    /// <summary>
    /// Covers the reference kinds Instantiate must treat differently: a child inside the cloned
    /// hierarchy, an object outside it, a serialized list mixing both, a reference to itself, and a
    /// private unserialized field. awakeCount shows whether Awake ran on the prefab or on the copy.
    /// </summary>
    public class Holder : MonoBehaviour
    {
        public Transform child;
        [SerializeField] private GameObject outside;
        [SerializeField] private List<Transform> items = new List<Transform>();
        [SerializeField] private Holder self;
        private int runtimeOnly;
        public int awakeCount;
        public GameObject Outside { get => outside; set => outside = value; }
        public List<Transform> Items => items;
        public Holder Self { get => self; set => self = value; }
        public int RuntimeOnly { get => runtimeOnly; set => runtimeOnly = value; }
        void Awake() => awakeCount++;
    }

    public class EngineTests
    {
        public EngineTests() { Engine.Reset(); Probe.Log.Clear(); Debug.Enabled = false; }

        [Fact]
        public void DestroyedObjectsTurnNullAtTheEndOfTheFrame()
        {
            var a = new GameObject("a");
            var child = new GameObject("c"); child.transform.SetParent(a.transform);
            var b = new GameObject("b");
            // Object.Destroy only marks the object: it still compares non-null and is truthy until
            // the frame ends, after which == null, the bool conversion and Equals(null) all report
            // it gone, and its child is gone with it.
            Object.Destroy(a);
            Assert.True(a != null && (bool)a);
            Engine.Frame(0.1f);
            Assert.True(a == null && child == null && !(bool)a && a.Equals(null));
            Assert.Null(GameObject.Find("c"));
            // With a 1 s delay the object survives nine 0.1 s frames (0.9 s) and is gone after two
            // more (1.1 s).
            Object.Destroy(b, 1f);
            Engine.RunFor(0.9f, 0.1f);
            Assert.True(b != null);
            Engine.RunFor(0.2f, 0.1f);
            Assert.True(b == null);
            var d = new GameObject("d");
            // DestroyImmediate takes effect at once, without waiting for a frame.
            Object.DestroyImmediate(d);
            Assert.True(d == null);
            Assert.Empty(Engine.RootObjects());
        }

        [Fact]
        public void LifecycleMessagesComeInUnityOrder()
        {
            var go = new GameObject("p");
            // AddComponent sends Awake and OnEnable at once; Start waits for the first frame and
            // comes before the first Update.
            go.AddComponent<Probe>();
            Assert.Equal(new[] { "p.Awake", "p.OnEnable" }, Probe.Log);
            Engine.Frame(0.1f);
            Assert.Equal(new[] { "p.Awake", "p.OnEnable", "p.Start", "p.Update", "p.LateUpdate" }, Probe.Log);
            Probe.Log.Clear();
            // Disabling the component sends OnDisable; deactivating the object afterwards sends
            // nothing more, and reactivating it sends no OnEnable while the component stays
            // disabled.
            go.GetComponent<Probe>().enabled = false;
            go.SetActive(false);
            Engine.Frame(0.1f);
            go.SetActive(true);
            Assert.Equal(new[] { "p.OnDisable" }, Probe.Log);
            Probe.Log.Clear();
            // Re-enabling sends OnEnable at once; Destroy lets this frame's Update and LateUpdate
            // run before OnDisable and OnDestroy at its end.
            go.GetComponent<Probe>().enabled = true;
            Object.Destroy(go);
            Engine.Frame(0.1f);
            Assert.Equal(new[] { "p.OnEnable", "p.Update", "p.LateUpdate", "p.OnDisable", "p.OnDestroy" }, Probe.Log);

            Probe.Log.Clear();
            // A component added under an inactive root gets no Awake until the root becomes
            // active, and its Start follows on the next frame, after Awake and OnEnable.
            var root = new GameObject("root"); root.SetActive(false);
            var kid = new GameObject("kid"); kid.transform.SetParent(root.transform);
            kid.AddComponent<Probe>();
            Engine.Frame(0.1f);
            Assert.Empty(Probe.Log);
            root.SetActive(true);
            Assert.Equal(new[] { "kid.Awake", "kid.OnEnable" }, Probe.Log);
            Engine.Frame(0.1f);
            Assert.Equal("kid.Start", Probe.Log[2]);
        }

        [Fact]
        public void CoroutinesWaitOnGameTimeRealtimeAndNestedRoutines()
        {
            var p = new GameObject("p").AddComponent<Runner>();
            // Starting a routine runs it up to its first yield, and Wait yields before logging, so
            // nothing is logged yet.
            Time.timeScale = 0.5f;
            p.StartCoroutine(p.Wait(new WaitForSeconds(1f), "game"));
            p.StartCoroutine(p.Wait(new WaitForSecondsRealtime(1f), "real"));
            p.StartCoroutine(p.Wait(null, "next"));
            Assert.Empty(Probe.Log);
            // The null yield resumes on the very next frame.
            Engine.Frame(0.1f);
            Assert.Equal(new[] { "next" }, Probe.Log);
            // After the first 0.1 s frame and 1.0 s more, 1.1 s of real time has passed but only
            // 0.55 s of game time at scale 0.5, so only the realtime wait has ended; the next 1.0
            // s brings game time to 1.05 s and ends the other.
            Engine.RunFor(1.0f, 0.1f);
            Assert.Equal(new[] { "next", "real" }, Probe.Log);
            Engine.RunFor(1.0f, 0.1f);
            Assert.Equal(new[] { "next", "real", "game" }, Probe.Log);

            Probe.Log.Clear(); Time.timeScale = 1f;
            // outer0 is logged while starting; the nested Inner routine's 0.5 s wait ends before
            // outer1, and the child started with StartCoroutine must finish its 1 s wait before
            // outer2.
            p.StartCoroutine(p.Outer());
            Assert.Equal(new[] { "outer0" }, Probe.Log);
            Engine.RunFor(0.5f, 0.1f);
            Assert.Equal(new[] { "outer0", "inner", "outer1" }, Probe.Log);
            Engine.RunFor(1.0f, 0.1f);
            Assert.Equal(new[] { "outer0", "inner", "outer1", "child", "outer2" }, Probe.Log);
        }

        [Fact]
        public void CoroutinesStopOnDeactivationDestroyAndStopCoroutine()
        {
            var p = new GameObject("p").AddComponent<Runner>();
            // Steps logs a0 and b0 while starting, then one entry per frame each, so after b is
            // stopped only a continues.
            p.StartCoroutine(p.Steps("a"));
            var b = p.StartCoroutine(p.Steps("b"));
            Engine.Frame(0.1f);
            p.StopCoroutine(b);
            Engine.Frame(0.1f);
            Assert.Equal(new[] { "a0", "b0", "a1", "b1", "a2" }, Probe.Log);
            // Deactivating and reactivating the object stops its routines for good: three more
            // frames add nothing to the five entries.
            p.gameObject.SetActive(false);
            p.gameObject.SetActive(true);
            Engine.RunFrames(3);
            Assert.Equal(5, Probe.Log.Count);
            p.gameObject.SetActive(false);
            // StartCoroutine on an inactive object returns null and starts nothing.
            Assert.Null(p.StartCoroutine(p.Steps("c")));
            p.gameObject.SetActive(true);

            var errors = new List<string>();
            // The exception from Throws arrives through Debug.Logged as LogType.Exception while
            // ErrorsEnabled is off, and d keeps running; its entries follow the five earlier ones,
            // hence GetRange(5, 3).
            Debug.ErrorsEnabled = false;
            System.Action<LogType, string> onLog = (t, m) => { if (t == LogType.Exception) errors.Add(m); };
            Debug.Logged += onLog;
            p.StartCoroutine(p.Throws());
            p.StartCoroutine(p.Steps("d"));
            Engine.RunFrames(2);
            Debug.Logged -= onLog;
            Debug.ErrorsEnabled = true;
            Assert.Single(errors);
            Assert.Contains("boom", errors[0]);
            Assert.Equal(new[] { "d0", "d1", "d2" }, Probe.Log.GetRange(5, 3));
        }

        [Fact]
        public void TransformsComposeParentRotationAndScale()
        {
            var parent = new GameObject("parent").transform;
            parent.position = new Vector3(10, 0, 0);
            parent.localRotation = Quaternion.Euler(0, 0, 90);
            parent.localScale = new Vector3(2, 2, 2);
            var child = new GameObject("child").transform;
            child.SetParent(parent, false);
            child.localPosition = new Vector3(1, 0, 0);
            // The child's local (1, 0, 0) is scaled by 2 to (2, 0, 0), rotated 90 degrees about z
            // to (0, 2, 0) and moved by the parent's (10, 0, 0), giving (10, 2, 0);
            // InverseTransformPoint undoes this.
            Near(new Vector3(10, 2, 0), child.position);
            Near(new Vector3(1, 0, 0), parent.InverseTransformPoint(child.position));
            Near(new Vector3(0, 0, 90), child.eulerAngles);

            var other = new GameObject("other").transform;
            other.position = new Vector3(5, 5, 5);
            // With worldPositionStays true the world position is kept and the local scale becomes
            // 0.5 to cancel the parent's 2; SetParent(null, false) then makes local and world
            // values equal.
            other.SetParent(parent, true);
            Near(new Vector3(5, 5, 5), other.position);
            Near(new Vector3(0.5f, 0.5f, 0.5f), other.localScale);
            other.SetParent(null, false);
            Near(other.localPosition, other.position);

            var g = new GameObject("g").transform; g.SetParent(child, false);
            // Find follows a slash-separated path below the transform and gives null when any step
            // is missing.
            Assert.Same(g, parent.Find("child/g"));
            Assert.Null(parent.Find("child/x"));
            other.SetParent(parent, false);
            Assert.Equal(1, other.GetSiblingIndex());
            // Moving to the first sibling changes GetChild and the order in which the parent
            // enumerates its children.
            other.SetAsFirstSibling();
            Assert.Same(other, parent.GetChild(0));
            var names = new List<string>(); foreach (Transform t in parent) names.Add(t.name);
            Assert.Equal(new[] { "other", "child" }, names);
            // Local Euler angles read back exactly as set, not in another equivalent form.
            child.localEulerAngles = new Vector3(10, 20, 30);
            Near(new Vector3(10, 20, 30), child.localEulerAngles);
        }

        [Fact]
        public void RectTransformsFollowAnchorsAndPivot()
        {
            var canvas = new GameObject("canvas", typeof(RectTransform)).GetComponent<RectTransform>();
            canvas.sizeDelta = new Vector2(1080, 1920);
            canvas.position = new Vector3(540, 960, 0);
            var panel = new GameObject("panel", typeof(RectTransform)).GetComponent<RectTransform>();
            panel.SetParent(canvas, false);
            // Stretch anchors with sizeDelta (-80, -80) give 1080 - 80 by 1920 - 80, that is 1000
            // by 1840, and with the default centre pivot the rect starts at (-500, -920).
            panel.anchorMin = Vector2.zero; panel.anchorMax = Vector2.one; panel.sizeDelta = new Vector2(-80, -80);
            Assert.Equal(new Rect(-500, -920, 1000, 1840), panel.rect);
            var box = new GameObject("box", typeof(RectTransform)).GetComponent<RectTransform>();
            box.SetParent(panel, false);
            // The box hangs from the panel's top-left corner by its own top-left pivot. That
            // corner sits at (540 - 500, 960 + 920) = (40, 1880), so anchoredPosition (10, -10)
            // puts the top-left corner c[1] at (50, 1870), and the 200 by 50 size puts the
            // bottom-right corner c[3] at (250, 1820).
            box.anchorMin = box.anchorMax = new Vector2(0, 1); box.pivot = new Vector2(0, 1);
            box.anchoredPosition = new Vector2(10, -10); box.sizeDelta = new Vector2(200, 50);
            var c = new Vector3[4];
            box.GetWorldCorners(c);
            Near(new Vector3(50, 1870, 0), c[1]);
            Near(new Vector3(250, 1820, 0), c[3]);
        }

        [Fact]
        public void InstantiateClonesHierarchyAndRemapsReferences()
        {
            var outside = new GameObject("outside");
            // A prefab-marked object gets no Awake and is not found by GameObject.Find, so only
            // the clone reacts.
            var prefab = Engine.MarkAsPrefab(new GameObject("Item"));
            var child = new GameObject("Label"); child.transform.SetParent(prefab.transform, false);
            child.transform.localPosition = new Vector3(1, 2, 3);
            var h = prefab.AddComponent<Holder>();
            h.child = child.transform; h.Outside = outside; h.Items.Add(child.transform); h.Items.Add(outside.transform); h.Self = h;
            h.RuntimeOnly = 7;
            var parent = new GameObject("content").transform;
            parent.position = new Vector3(100, 0, 0);

            // Instantiate copies the hierarchy, remaps references that point inside it to the
            // copies, keeps references to outside objects, builds a new list with remapped
            // entries, points the self reference at the new Holder and leaves the unserialized
            // field at 0. With the prefab root at the origin under content at (100, 0, 0), Label's
            // local (1, 2, 3) lands at (101, 2, 3).
            var clone = Object.Instantiate(prefab, parent);
            var ch = clone.GetComponent<Holder>();
            Assert.Equal("Item(Clone)", clone.name);
            Assert.NotSame(h, ch);
            Assert.Same(clone.transform.Find("Label"), ch.child);
            Assert.Same(outside, ch.Outside);
            Assert.Equal(new[] { ch.child, outside.transform }, ch.Items);
            Assert.NotSame(h.Items, ch.Items);
            Assert.Same(ch, ch.Self);
            Assert.Equal(0, ch.RuntimeOnly);
            Assert.Equal(1, ch.awakeCount);
            Assert.Equal(0, h.awakeCount);
            Near(new Vector3(101, 2, 3), ch.child.position);
            Assert.True(clone.activeInHierarchy);
            Assert.Null(GameObject.Find("Item"));
            Assert.Same(clone, GameObject.Find("Item(Clone)"));

            // Instantiating a component clones its whole GameObject, returns the copied component
            // and places the copy at the given position.
            var byComponent = Object.Instantiate(ch, new Vector3(0, 5, 0), Quaternion.identity);
            Assert.Same(byComponent.transform.Find("Label"), byComponent.child);
            Near(new Vector3(0, 5, 0), byComponent.transform.position);
        }

        [Fact]
        public void CameraMapsScreenAndWorldBothWays()
        {
            var rig = new GameObject("rig").transform;
            rig.position = new Vector3(0, 1, 10);
            // The rig is turned 180 degrees about y, so the camera at z 10 looks towards -z and a
            // point 12 units in front has z below 10.
            rig.rotation = Quaternion.Euler(0, 180, 0);
            var cam = new GameObject("cam") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.transform.SetParent(rig, false);
            Assert.Same(cam, Camera.main);
            // Zeroing m02 and setting m12 to -0.5 shifts the perspective projection off centre
            // vertically; the round trip and the ray must still agree with it. The orthographic
            // pass resets the matrix first.
            var m = cam.projectionMatrix; m.m02 = 0; m.m12 = -0.5f; cam.projectionMatrix = m;
            foreach (var ortho in new[] { false, true })
            {
                cam.orthographic = ortho;
                if (ortho) cam.ResetProjectionMatrix();
                var s = new Vector3(300, 1500, 12);
                var w = cam.ScreenToWorldPoint(s);
                Near(s, cam.WorldToScreenPoint(w));
                Assert.True(w.z < 10);
                var ray = cam.ScreenPointToRay(s);
                // Projecting w onto the ray from ScreenPointToRay must give w back, that is, w
                // lies on the ray.
                var onRay = ray.origin + ray.direction * Vector3.Dot(w - ray.origin, ray.direction);
                Near(w, onRay);
            }
            // Camera.main depends on the MainCamera tag, so removing the tag makes it null.
            cam.gameObject.tag = "Untagged";
            Assert.Null(Camera.main);
        }

        [Fact]
        public void ShotThroughCatcherPicksTheInnermostRing()
        {
            // The camera at z -10 looks along +z at the target. The catcher box is 10 by 10
            // locally, 20 by 20 under the target's scale of 2, and the 3D raycast sees only it,
            // not the 2D rings.
            var cam = new GameObject("cam") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.transform.position = new Vector3(0, 0, -10);
            var target = new GameObject("Target0").transform;
            target.position = new Vector3(1, 1, 0);
            target.localScale = new Vector3(2, 2, 1);
            var catcher = new GameObject("TarPosCatcher").AddComponent<BoxCollider>();
            catcher.transform.SetParent(target, false);
            catcher.size = new Vector3(10, 10, 0.001f);
            // Ring n has local radius 0.5 * (11 - n), so world radius 11 - n after the scale:
            // Target_10 is 1 and Target_1 is 10. Each ring sits a little nearer the camera as n
            // grows.
            for (int n = 10; n >= 1; n--)
            {
                var ring = new GameObject("Target_" + n).AddComponent<CircleCollider2D>();
                ring.transform.SetParent(target, false);
                ring.transform.localPosition = new Vector3(0, 0, -0.01f * n);
                ring.radius = 0.5f * (11 - n);
            }
            // The shot lands 2.5 from the centre: Target_9 (radius 2) misses it, and of the rings
            // that contain it the 2D query returns Target_8 (radius 3), the smallest.
            var world = new Vector3(1 + 2.5f, 1, 0);
            Assert.True(Physics.Raycast(cam.ScreenPointToRay(cam.WorldToScreenPoint(world)), out var hit));
            Assert.Equal("TarPosCatcher", hit.collider.name);
            Near(world, hit.point);
            var h2 = Physics2D.Raycast(hit.point, hit.point, 1);
            Assert.True(h2);
            Assert.Equal("Target_8", h2.collider.name);
            Assert.False(Physics2D.Raycast(new Vector2(30, 30), new Vector2(30, 30), 1));
            // A missed raycast leaves the hit without a collider, and deactivating the target
            // takes its colliders out of queries.
            Assert.False(Physics.Raycast(new Ray(new Vector3(50, 0, -10), Vector3.forward), out var miss));
            Assert.Null(miss.collider);
            target.gameObject.SetActive(false);
            Assert.False(Physics.Raycast(cam.ScreenPointToRay(cam.WorldToScreenPoint(world)), out _));
        }

        [Fact]
        public void InputKeysAreDownForOneFrame()
        {
            bool down = false, held = false, up = false;
            // A key pressed between frames reads as down and held in the next frame, and as up but
            // not down in the frame after.
            Engine.PressKey(KeyCode.Return);
            Engine.Frame(0.1f);
            down = Input.GetKeyDown(KeyCode.Return); held = Input.GetKey(KeyCode.Return);
            Engine.Frame(0.1f);
            up = Input.GetKeyUp(KeyCode.Return);
            Assert.True(down && held);
            Assert.True(up && !Input.GetKeyDown(KeyCode.Return));
            // A click behaves the same way for mouse button 0, also readable as KeyCode.Mouse0,
            // and sets mousePosition.
            Engine.Click(new Vector3(10, 20, 0));
            Engine.Frame(0.1f);
            Assert.True(Input.GetMouseButtonDown(0) && Input.mousePosition == new Vector3(10, 20, 0));
            Engine.Frame(0.1f);
            Assert.True(Input.GetMouseButtonUp(0) && Input.GetKeyUp(KeyCode.Mouse0));
        }

        [Fact]
        public void PlayerPrefsSurviveResetThroughTheFile()
        {
            // A unique file per run keeps tests apart; Save writes the values set so far, and
            // Engine.Reset reloads from the file, so the key set after Save is lost.
            PlayerPrefs.FilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "prefs-" + System.Guid.NewGuid() + ".json");
            PlayerPrefs.SetString("day", "2026-12-13"); PlayerPrefs.SetInt("n", 3);
            PlayerPrefs.Save();
            PlayerPrefs.SetInt("unsaved", 1);
            Engine.Reset();
            Assert.Equal("2026-12-13", PlayerPrefs.GetString("day"));
            Assert.Equal(3, PlayerPrefs.GetInt("n"));
            Assert.False(PlayerPrefs.HasKey("unsaved"));
            System.IO.File.Delete(PlayerPrefs.FilePath);
            PlayerPrefs.FilePath = null;
        }

        /// <summary>
        /// The tolerance scales with the expected vector's size: for (10, 2, 0), about 10.2 long,
        /// the allowed error is about 0.0102.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual, float eps = 1e-3f) =>
            Assert.True((expected - actual).magnitude < eps * System.Math.Max(1f, expected.magnitude), $"expected {expected.ToString("F4")} got {actual.ToString("F4")}");
    }
}
