// Stand-in for Unity's Canvas (namespace UnityEngine): a root canvas that is not world space lays its RectTransform
// over the screen the way Unity does (overlay: screen pixels at z 0; camera: planeDistance in front of worldCamera).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private float m_PlaneDistance = 100f;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private float m_ScaleFactor = 1f;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
        public float planeDistance { get => m_PlaneDistance; set => m_PlaneDistance = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = value; }

        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c && c.enabled) root = c;
                return root;
            }
        }

        public static void ForceUpdateCanvases()
        {
            foreach (var c in FindObjectsOfType<Canvas>()) c.UpdateRect();
        }

        private void OnEnable() => UpdateRect();
        private void LateUpdate() => UpdateRect();

        internal void UpdateRect()
        {
            if (!isRootCanvas || m_RenderMode == RenderMode.WorldSpace) return;
            var rt = (RectTransform)transform;
            float w = Screen.width, h = Screen.height;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(w / m_ScaleFactor, h / m_ScaleFactor);
            var cam = m_RenderMode == RenderMode.ScreenSpaceCamera ? m_Camera : null;
            if (cam == null)
            {
                rt.rotation = Quaternion.identity;
                rt.localScale = Vector3.one * m_ScaleFactor;
                rt.position = new Vector3(w / 2f, h / 2f, 0f);
                return;
            }
            float worldHeight = cam.orthographic ? 2f * cam.orthographicSize
                : 2f * m_PlaneDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float s = worldHeight / h * m_ScaleFactor;
            rt.rotation = cam.transform.rotation;
            rt.localScale = new Vector3(s, s, s);
            rt.position = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, m_PlaneDistance));
        }
    }

    public sealed class CanvasRenderer : Component
    {
        private float m_Alpha = 1f;
        /// <summary>
        /// Here cull is only stored. In Unity, setting it stops the renderer from drawing its
        /// geometry.
        /// </summary>
        public bool cull { get; set; }
        public float GetAlpha() => m_Alpha;
        public void SetAlpha(float alpha) => m_Alpha = alpha;
    }
}
