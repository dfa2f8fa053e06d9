// Stand-ins for Unity's Camera, Physics/Physics2D raycasts and colliders.
// Camera: screen is Screen.width x Screen.height (1080 x 1920), origin bottom left; one mapping for both ways:
// clip = projectionMatrix * worldToCameraMatrix * p (Unity's conventions: camera looks along its +Z, view space -Z;
// a projectionMatrix set by code is used as is). Screen z = distance along the camera's forward.
// Physics.Raycast: box and sphere colliders (world position, rotation, lossy scale); a ray starting inside a
// collider does not hit it; nearest hit first. Physics2D.Raycast: colliders containing the origin (xy) come first
// (distance 0), the smallest of them first (concentric rings: the innermost ring wins); otherwise the nearest
// entry along the ray within distance. Triggers are hit too. Results of RaycastNonAlloc/RaycastAll are sorted by distance.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{

    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f, fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth;
        public Rect rect = new Rect(0, 0, 1, 1);
        Matrix4x4? customProjection;

        public static Camera main => Engine.LiveBehaviours<Camera>().Where(c => c.CompareTag("MainCamera")).OrderByDescending(c => c.depth).FirstOrDefault();
        public static Camera[] allCameras => Engine.LiveBehaviours<Camera>().ToArray();

        public int pixelWidth => (int)(Screen.width * rect.width);
        public int pixelHeight => (int)(Screen.height * rect.height);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight);
        /// <summary>
        /// The setter ignores its value, so aspect always follows the pixel rect; in Unity a set
        /// aspect stays until ResetAspect is called.
        /// </summary>
        public float aspect { get => (float)pixelWidth / pixelHeight; set { } }
        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => customProjection = value;
        }
        public void ResetProjectionMatrix() => customProjection = null;
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        float Depth(Vector3 world) => -worldToCameraMatrix.MultiplyPoint3x4(world).z;
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            var pr = pixelRect;
            return new Vector3(pr.x + v.x * pr.width, pr.y + v.y * pr.height, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var c = projectionMatrix * worldToCameraMatrix * new Vector4(p.x, p.y, p.z, 1);
            float w = c.w == 0 ? 1e-6f : c.w;
            return new Vector3((c.x / w + 1) * 0.5f, (c.y / w + 1) * 0.5f, Depth(p));
        }
        public Vector3 ScreenToViewportPoint(Vector3 s) { var pr = pixelRect; return new Vector3((s.x - pr.x) / pr.width, (s.y - pr.y) / pr.height, s.z); }
        void Unproject(Vector3 viewport, out Vector3 near, out Vector3 far)
        {
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            float x = viewport.x * 2 - 1, y = viewport.y * 2 - 1;
            near = inv.MultiplyPoint(new Vector3(x, y, -1));
            far = inv.MultiplyPoint(new Vector3(x, y, 1));
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Unproject(v, out var n, out var f);
            float dn = Depth(n), df = Depth(f);
            float t = Math.Abs(df - dn) < 1e-9f ? 0f : (v.z - dn) / (df - dn);
            return n + (f - n) * t;
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Ray ViewportPointToRay(Vector3 v) { Unproject(v, out var n, out var f); return new Ray(n, f - n); }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));
    }


    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
    }
    /// <summary>
    /// Only constraints is kept: nothing moves this body, and it has no velocity, gravity or
    /// collisions as in Unity.
    /// </summary>
    public class Rigidbody : Component
    {
        public RigidbodyConstraints constraints;
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        /// <summary>
        /// This is always the collider's transform; Unity gives the attached Rigidbody's transform
        /// when there is one.
        /// </summary>
        public Transform transform => m_Collider?.transform;
    }

    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Vector2 centroid { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider => m_Collider;
        public Transform transform => m_Collider?.transform;
        public static implicit operator bool(RaycastHit2D h) => h.m_Collider != null;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true, isTrigger;
        internal abstract bool Intersect(Ray ray, out float distance, out Vector3 normal);
        internal static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tEnter, out int axis)
        {
            tEnter = float.NegativeInfinity; float tExit = float.PositiveInfinity; axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                float a = (min[i] - o[i]) / d[i], b = (max[i] - o[i]) / d[i];
                if (a > b) (a, b) = (b, a);
                if (a > tEnter) { tEnter = a; axis = i; }
                tExit = Math.Min(tExit, b);
                if (tEnter > tExit) return false;
            }
            return tExit >= 0;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0; normal = Vector3.zero;
            var tr = transform;
            var o = tr.InverseTransformPoint(ray.origin);
            var d = tr.InverseTransformVector(ray.direction);
            var h = size * 0.5f;
            if (!Slab(o, d, center - h, center + h, out float t, out int axis) || t < 0) return false;
            var pl = o + d * t;
            distance = Vector3.Distance(ray.origin, tr.TransformPoint(pl));
            var n = Vector3.zero; n[axis] = -Math.Sign(d[axis]);
            normal = tr.TransformDirection(n).normalized;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0; normal = Vector3.zero;
            var s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            var c = transform.TransformPoint(center);
            var oc = ray.origin - c;
            if (oc.sqrMagnitude <= r * r) return false;
            float b = Vector3.Dot(oc, ray.direction), disc = b * b - (oc.sqrMagnitude - r * r);
            if (disc < 0) return false;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0) return false;
            distance = t; normal = (ray.GetPoint(t) - c).normalized;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1, IgnoreRaycastLayer = 1 << 2;
        public static bool queriesHitTriggers = true;
        static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Engine.FindObjects(typeof(Collider), false))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !queriesHitTriggers)) continue;
                if (c.Intersect(ray, out float d, out var n) && d <= maxDistance)
                    hits.Add(new RaycastHit { m_Collider = c, distance = d, point = ray.GetPoint(d), normal = n });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(ray, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        /// <summary>
        /// Unity does not promise any order for these results, so the nearest-first order here is
        /// not something Unity code can rely on.
        /// </summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(ray, maxDistance, layerMask);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;
        internal Vector2 Center => transform.TransformPoint(offset);
        internal abstract bool Contains(Vector2 p);
        internal abstract float Area { get; }
        internal abstract bool Entry(Vector2 o, Vector2 d, out float t);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal float WorldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        internal override bool Contains(Vector2 p) => (p - Center).sqrMagnitude <= WorldRadius * WorldRadius;
        internal override float Area => Mathf.PI * WorldRadius * WorldRadius;
        internal override bool Entry(Vector2 o, Vector2 d, out float t)
        {
            t = 0; var oc = o - Center; float r = WorldRadius;
            float b = Vector2.Dot(oc, d), disc = b * b - (oc.sqrMagnitude - r * r);
            if (disc < 0) return false;
            t = -b - Mathf.Sqrt(disc);
            return t >= 0;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override bool Contains(Vector2 p)
        {
            var l = (Vector2)transform.InverseTransformPoint(new Vector3(p.x, p.y, transform.position.z)) - offset;
            return Math.Abs(l.x) <= size.x / 2 && Math.Abs(l.y) <= size.y / 2;
        }
        internal override float Area { get { var s = transform.lossyScale; return Math.Abs(size.x * s.x * size.y * s.y); } }
        internal override bool Entry(Vector2 o, Vector2 d, out float t)
        {
            var z = transform.position.z;
            var lo = transform.InverseTransformPoint(new Vector3(o.x, o.y, z)); var ld = transform.InverseTransformVector(new Vector3(d.x, d.y, 0));
            var h = new Vector3(size.x / 2, size.y / 2, 1);
            var c = new Vector3(offset.x, offset.y, lo.z);
            bool hit = Collider.Slab(lo, ld, c - h, c + h, out float lt, out _);
            t = hit ? Vector2.Distance(o, transform.TransformPoint(lo + ld * lt)) : 0;
            return hit && lt >= 0;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1;
        public static bool queriesHitTriggers = true, queriesStartInColliders = true;
        static IEnumerable<Collider2D> Colliders(int mask) => Engine.LiveBehaviours<Collider2D>()
            .Where(c => (mask & (1 << c.gameObject.layer)) != 0 && (!c.isTrigger || queriesHitTriggers));
        static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int mask)
        {
            var d = direction.normalized;
            var hits = new List<(RaycastHit2D hit, float area)>();
            foreach (var c in Colliders(mask))
            {
                // Choosing the smallest area first among colliders that hold the origin is this
                // stub's own rule, and Unity does not promise that order. normal is left zero on
                // every hit here, whereas Unity fills it in.
                if (queriesStartInColliders && c.Contains(origin))
                    hits.Add((new RaycastHit2D { m_Collider = c, point = origin, distance = 0, fraction = 0, centroid = origin }, c.Area));
                else if (d != Vector2.zero && c.Entry(origin, d, out float t) && t <= distance)
                    hits.Add((new RaycastHit2D { m_Collider = c, point = origin + d * t, distance = t, fraction = distance > 0 && !float.IsInfinity(distance) ? t / distance : 0, centroid = origin + d * t }, c.Area));
            }
            return hits.OrderBy(h => h.hit.distance).ThenBy(h => h.area).Select(h => h.hit).ToList();
        }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var h = Cast(origin, direction, distance, layerMask);
            return h.Count > 0 ? h[0] : default;
        }
    }

}
