/*
 * Builds canvases and UI elements in code and checks the GraphicRaycaster and EventSystem: which
 * graphics a screen point hits and in what order, how a click reaches a Button, and how choosing a
 * Dropdown item updates its value.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.EngineUI
{
    public class UiTests
    {
        /// <summary>
        /// Parents before setting size and position, with worldPositionStays false, so both are
        /// relative to the parent's anchors.
        /// </summary>
        private static T AddUi<T>(string name, Transform parent, Vector2 pos, Vector2 size) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.sizeDelta = size;
            rt.anchoredPosition = pos;
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Without a camera the canvas keeps its default render mode; with one it renders in
        /// ScreenSpaceCamera through that camera. Each canvas gets its own GraphicRaycaster, which
        /// Hits queries.
        /// </summary>
        private static Canvas NewCanvas(Camera cam)
        {
            var go = new GameObject("Canvas", typeof(RectTransform));
            var canvas = go.AddComponent<Canvas>();
            if (cam != null) { canvas.renderMode = RenderMode.ScreenSpaceCamera; canvas.worldCamera = cam; }
            go.AddComponent<GraphicRaycaster>();
            return canvas;
        }

        private static List<string> Hits(Canvas canvas, Vector2 screen)
        {
            var results = new List<RaycastResult>();
            canvas.GetComponent<GraphicRaycaster>().Raycast(new PointerEventData(null) { position = screen }, results);
            return results.Select(r => r.gameObject.name).ToList();
        }

        [Fact]
        public void RaycasterReturnsActiveTargetsTopmostFirst()
        {
            Engine.Reset();
            var camGo = new GameObject("Cam") { tag = "MainCamera" };
            var cam = camGo.AddComponent<Camera>();
            camGo.transform.position = new Vector3(3, 2, -50);
            // Both passes must give the same hits, the second with the camera moved off the
            // origin.
            foreach (var canvas in new[] { NewCanvas(null), NewCanvas(cam) })
            {
                AddUi<Image>("Back", canvas.transform, new Vector2(300, 500), new Vector2(200, 200));
                AddUi<Image>("Front", canvas.transform, new Vector2(300, 500), new Vector2(100, 100));
                // An inactive object and a graphic with raycastTarget off are never hit, though
                // they cover the same point.
                AddUi<Image>("Hidden", canvas.transform, new Vector2(300, 500), new Vector2(100, 100)).gameObject.SetActive(false);
                AddUi<Text>("Label", canvas.transform, new Vector2(300, 500), new Vector2(100, 100)).raycastTarget = false;
                Engine.RunFrames(1);

                // The canvas covers the screen, so anchoredPosition (300, 500) is screen point (840, 1460).
                Assert.Equal(new[] { "Front", "Back" }, Hits(canvas, new Vector2(840, 1460)));
                // 75 to the right of centre is past Front's half-width of 50 but inside Back's
                // 100; 120 is outside both.
                Assert.Equal(new[] { "Back" }, Hits(canvas, new Vector2(840 + 75, 1460)));
                Assert.Empty(Hits(canvas, new Vector2(840 + 120, 1460)));
                canvas.gameObject.SetActive(false);
            }
        }

        [Fact]
        public void PointerClickRunsButtonAndDropdownItemAppliesChoice()
        {
            Engine.Reset();
            var es = new GameObject("EventSystem");
            es.AddComponent<EventSystem>();
            es.AddComponent<StandaloneInputModule>();
            var canvas = NewCanvas(null);
            var button = AddUi<Button>("Btn", canvas.transform, new Vector2(0, 0), new Vector2(200, 100));
            button.gameObject.AddComponent<Image>();
            AddUi<Text>("Caption", button.transform, Vector2.zero, new Vector2(200, 100));
            int clicks = 0;
            button.onClick.AddListener(() => clicks++);
            Engine.RunFrames(1);

            Engine.Click(new Vector3(540 + 50, 960)); // on the label child: the click reaches the Button above it
            Engine.RunFrames(3);
            Assert.Equal(1, clicks);
            // A non-interactable Button ignores a click on its centre.
            button.interactable = false;
            Engine.Click(new Vector3(540, 960));
            Engine.RunFrames(3);
            Assert.Equal(1, clicks);

            var dropdown = AddUi<Dropdown>("Drop", canvas.transform, new Vector2(0, 400), new Vector2(200, 50));
            dropdown.AddOptions(new List<string> { "2", "3", "4" });
            int chosen = -1;
            dropdown.onValueChanged.AddListener(v => chosen = v);
            // Show builds the option list as children named by index and text; turning on the
            // toggle of item 2 sets value 2 at once and fires onValueChanged, and the list is
            // removed by the next frame.
            dropdown.Show();
            var item = dropdown.transform.Find("Dropdown List/Viewport/Content/Item 2: 4");
            item.GetComponent<Toggle>().isOn = true;
            Assert.Equal(2, chosen);
            Assert.Equal(2, dropdown.value);
            Engine.RunFrames(1);
            Assert.Null(dropdown.transform.Find("Dropdown List"));
        }
    }
}
