// Stand-in for Unity's GraphicRaycaster: the active, enabled raycast-target graphics of its canvas whose rect
// contains the screen point (seen through the canvas camera), topmost (latest in hierarchy draw order) first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None, TwoD, ThreeD, All }

        [SerializeField] private bool m_IgnoreReversedGraphics = true;
        [SerializeField] private BlockingObjects m_BlockingObjects = BlockingObjects.None;

        public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }
        public BlockingObjects blockingObjects { get => m_BlockingObjects; set => m_BlockingObjects = value; }

        private Canvas canvas => GetComponent<Canvas>();

        public override int sortOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;

        public override Camera eventCamera
        {
            get
            {
                var c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                if (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null || !c.isActiveAndEnabled) return;
            c.rootCanvas.UpdateRect();
            var cam = eventCamera;
            var hits = new List<(Graphic g, int depth, Vector3 world)>();
            int order = 0;
            void Walk(Transform t)
            {
                if (!t.gameObject.activeInHierarchy) return;
                order++;
                var g = t.GetComponent<Graphic>();
                // Only the rect test decides a hit here. Unity's raycaster also asks each
                // graphic's own Raycast, so masks and raycast filters take part, and it honours
                // ignoreReversedGraphics and blockingObjects. This stub stores those two settings
                // but never reads them.
                if (g != null && g.isActiveAndEnabled && g.raycastTarget && g.canvas == c
                    && Hit(g.rectTransform, eventData.position, cam, out var world))
                    hits.Add((g, order, world));
                for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i));
            }
            Walk(c.transform);
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            foreach (var (g, depth, world) in hits)
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = this, depth = depth, index = resultAppendList.Count,
                    distance = cam != null ? Vector3.Distance(cam.transform.position, world) : 0f,
                    sortingOrder = c.sortingOrder, worldPosition = world, worldNormal = -g.transform.forward,
                    screenPosition = eventData.position,
                });
        }

        // Where the ray through the screen point meets the rect's plane, and whether that lies inside the rect.
        private static bool Hit(RectTransform rt, Vector2 screen, Camera cam, out Vector3 world)
        {
            world = default;
            if (rt == null) return false;
            var ray = cam == null ? new Ray(new Vector3(screen.x, screen.y, -100000f), Vector3.forward) : cam.ScreenPointToRay(screen);
            Vector3 n = rt.forward;
            float denom = Vector3.Dot(n, ray.direction);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float dist = Vector3.Dot(rt.position - ray.origin, n) / denom;
            if (dist < 0f) return false;
            world = ray.GetPoint(dist);
            return rt.rect.Contains((Vector2)rt.InverseTransformPoint(world));
        }
    }
}
