// Stand-in for Unity's UI controls: Selectable, Button, Toggle, Dropdown, InputField, ScrollRect.
// A pointer click (EventSystem) or onClick.Invoke() runs a Button; Dropdown.Show builds the
// "Dropdown List/Viewport/Content/Item i: text" hierarchy with a Toggle per option, as Unity names it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        /// <summary>
        /// Unlike Unity, a parent CanvasGroup with interactable off does not make this false; only
        /// the control's own flag counts.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        protected virtual void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }

        public virtual void Select()
        {
            if (EventSystem.current != null && !EventSystem.current.alreadySelecting) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
        /// <summary>
        /// These handlers do nothing in this stub. Unity's Selectable uses them to track its
        /// highlighted, pressed and selected state and to play the colour, sprite or animation
        /// transition.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    /// <summary>
    /// Unity's Button also clicks on the Submit event of the selected object; this stub reacts only
    /// to pointer clicks and direct onClick.Invoke() calls.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>
        /// There is no ToggleGroup here, so turning one toggle on never turns others off as Unity's
        /// grouped toggles do.
        /// </summary>
        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (sendCallback) m_OnValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        private GameObject m_Dropdown;

        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public Image captionImage { get => m_CaptionImage; set { m_CaptionImage = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            var data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = data.text ?? "";
            if (m_CaptionImage != null) { m_CaptionImage.sprite = data.image; m_CaptionImage.enabled = data.image != null; }
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }

        protected virtual void Start() => RefreshShownValue();

        public virtual void OnPointerClick(PointerEventData eventData) => Show();

        // The list hangs below the dropdown on a canvas of its own sorted on top, with a raycaster, as in Unity.
        public void Show()
        {
            // Unlike Unity, the list is built from scratch rather than cloned from a template. No
            // full-screen blocker is added either, so a click outside the list does not close it.
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
            float h = ((RectTransform)transform).rect.height;
            m_Dropdown = NewRect("Dropdown List", transform, new Vector2(0, 0), new Vector2(1, 0), new Vector2(0.5f, 1), new Vector2(0, h * m_Options.Count));
            m_Dropdown.AddComponent<Image>();
            var listCanvas = m_Dropdown.AddComponent<Canvas>();
            listCanvas.overrideSorting = true;
            listCanvas.sortingOrder = 30000;
            m_Dropdown.AddComponent<GraphicRaycaster>();
            var viewport = NewRect("Viewport", m_Dropdown.transform, Vector2.zero, Vector2.one, new Vector2(0, 1), Vector2.zero);
            var content = NewRect("Content", viewport.transform, Vector2.zero, Vector2.one, new Vector2(0.5f, 1), Vector2.zero);
            for (int i = 0; i < m_Options.Count; i++)
            {
                var item = NewRect($"Item {i}: {m_Options[i].text}", content.transform, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 1), new Vector2(0, h));
                ((RectTransform)item.transform).anchoredPosition = new Vector2(0, -h * i);
                item.AddComponent<Image>();
                var toggle = item.AddComponent<Toggle>();
                toggle.SetIsOnWithoutNotify(i == m_Value);
                var label = NewRect("Item Label", item.transform, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero).AddComponent<Text>();
                label.text = m_Options[i].text ?? "";
                label.raycastTarget = false;
                toggle.onValueChanged.AddListener(_ => OnSelectItem(toggle));
            }
        }

        public void Hide()
        {
            // The list goes at once, while Unity fades it out and destroys it after a short delay.
            if (m_Dropdown != null) Destroy(m_Dropdown);
            m_Dropdown = null;
        }

        private void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn) toggle.SetIsOnWithoutNotify(true);
            var content = toggle.transform.parent;
            for (int i = 0; i < content.childCount; i++)
                if (content.GetChild(i) == toggle.transform) { value = i; break; }
            Hide();
        }

        private static GameObject NewRect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 sizeDelta)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot;
            rt.sizeDelta = sizeDelta;
            rt.anchoredPosition = Vector2.zero;
            return go;
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private bool m_Focused;
        private bool m_AllSelected;

        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public bool isFocused => m_Focused;

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
                if (value == m_Text) return;
                m_Text = value;
                UpdateLabel();
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        // Focus selects the whole text, so the first typing replaces it.
        public void ActivateInputField() { m_Focused = true; m_AllSelected = true; }

        // While focused, takes what was typed this frame: characters are appended, '\b' deletes the last one.
        private void Update()
        {
            if (!m_Focused || Input.inputString.Length == 0) return;
            string s = m_AllSelected ? "" : m_Text;
            m_AllSelected = false;
            // Characters only ever go to the end, and '\b' only removes the last one: there is no
            // caret or partial selection. Enter is appended like any other character instead of
            // ending the edit as in Unity's single-line field.
            foreach (char c in Input.inputString) s = c != '\b' ? s + c : s.Length > 0 ? s.Substring(0, s.Length - 1) : s;
            text = s;
        }

        // A hidden field gives up the selection, so the next Select() focuses it again.
        private void OnDisable()
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();
        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();

        private void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }
    }

    /// <summary>
    /// Only verticalNormalizedPosition is modelled: there is no dragging, scroll wheel, inertia,
    /// elasticity or scrollbar support as in Unity, and horizontal and vertical are stored but
    /// never read.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }

        // 0 shows the bottom of the content, 1 its top (content taller than the viewport; viewport space).
        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = HiddenHeight(out var view, out float contentMin);
                return hidden <= 0 ? (view.yMin > contentMin ? 1f : 0f) : (view.yMin - contentMin) / hidden;
            }
            set
            {
                float hidden = HiddenHeight(out var view, out float contentMin);
                if (m_Content == null || hidden <= 0) return;
                float delta = view.yMin - value * hidden - contentMin;
                m_Content.anchoredPosition += new Vector2(0, delta);
            }
        }

        private float HiddenHeight(out Rect view, out float contentMin)
        {
            var vp = m_Viewport != null ? m_Viewport : (RectTransform)transform;
            view = vp.rect;
            contentMin = 0;
            if (m_Content == null) return 0;
            contentMin = m_Content.localPosition.y + m_Content.rect.yMin;
            return m_Content.rect.height - view.height;
        }
    }
}
