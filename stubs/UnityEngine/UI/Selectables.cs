// Stand-in for the Unity engine (UnityEngine.UI): selectable controls keeping their state and raising their events, nothing is drawn; only the members the project calls.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        public bool interactable { get; set; } = true;

        public virtual bool IsInteractable() => interactable;

        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        // A left press on an interactable control selects it.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Unity also requires a navigation mode other than None before selecting on a press,
            // and it tracks the pressed state; this stub selects on every left press of an
            // interactable control.
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
            {
                Select();
            }
        }

        /// <summary>
        /// Unity records the selection here to update the control's visual state; this stub keeps
        /// no such state, and OnDeselect likewise does nothing.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public partial class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick ??= new ButtonClickedEvent();
            set => m_OnClick = value;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public partial class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public partial class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value);
        }

        private void Set(bool value)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            onValueChanged?.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public partial class Slider : Selectable
    {
        [Serializable]
        public partial class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        // Changing a limit clamps the value again, raising onValueChanged if that moves it.
        public float minValue
        {
            get => m_MinValue;
            set { m_MinValue = value; Set(m_Value, true); }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set { m_MaxValue = value; Set(m_Value, true); }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set { m_WholeNumbers = value; Set(m_Value, true); }
        }

        public virtual float value
        {
            get => wholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (wholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                onValueChanged?.Invoke(newValue);
            }
        }
    }

    // Focus comes from selection (EventSystem.SetSelectedGameObject, Select, a pointer press);
    // losing it ends the edit and raises onEndEdit. Typing is the host's: it sets text.
    public partial class InputField : Selectable
    {
        [Serializable]
        public partial class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public partial class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = string.Empty;
        private int _caret;
        private int _anchor;

        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set => SetText(value);
        }

        /// <summary>
        /// Unlike Unity, the text is not filtered by line type, character validation or character
        /// limit before it is stored and passed to onValueChanged.
        /// </summary>
        private void SetText(string value)
        {
            value ??= string.Empty;
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            _caret = Math.Min(_caret, m_Text.Length);
            _anchor = Math.Min(_anchor, m_Text.Length);
            onValueChanged?.Invoke(m_Text);
        }

        public int caretPosition
        {
            get => _caret;
            set { _caret = Math.Clamp(value, 0, m_Text.Length); _anchor = _caret; }
        }

        public int selectionAnchorPosition
        {
            get => _anchor;
            set => _anchor = Math.Clamp(value, 0, m_Text.Length);
        }

        public int selectionFocusPosition
        {
            get => _caret;
            set => _caret = Math.Clamp(value, 0, m_Text.Length);
        }

        /// <summary>
        /// Focus begins during this call here, whereas Unity only requests it and focuses in the
        /// field's next LateUpdate, so isFocused is already true on return in this stub; selecting
        /// the whole text matches Unity's default onFocusSelectAll.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || isFocused)
            {
                return;
            }
            isFocused = true;
            _anchor = 0;
            _caret = m_Text.Length;
        }

        public void DeactivateInputField()
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            onEndEdit?.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }

    public partial class Dropdown : Selectable
    {
        [Serializable]
        public partial class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public partial class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public Text captionText { get; set; }

        public List<OptionData> options
        {
            get => m_Options ??= new List<OptionData>();
            set { m_Options = value; RefreshShownValue(); }
        }

        // Clamped to the options; with no options a new value is ignored, as in the engine.
        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool sendCallback)
        {
            // This early return applies in every mode here, while Unity skips it outside play
            // mode.
            if (input == m_Value || options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged?.Invoke(m_Value);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (var option in options)
            {
                this.options.Add(new OptionData { text = option });
            }
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text ?? string.Empty : string.Empty;
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }

        private RectTransform ViewRect => viewport != null ? viewport : transform as RectTransform;

        // 0 with the content's bottom at the view's bottom, 1 with its top at the view's top.
        public float verticalNormalizedPosition
        {
            get
            {
                if (content == null || ViewRect == null)
                {
                    return 0f;
                }
                GetBounds(out float viewMin, out float viewSize, out float contentMin, out float contentSize);
                if (contentSize <= viewSize)
                {
                    return viewMin > contentMin ? 1f : 0f;
                }
                return (viewMin - contentMin) / (contentSize - viewSize);
            }
            set
            {
                if (content == null || ViewRect == null)
                {
                    return;
                }
                // Unity first forces a canvas update so that the bounds reflect the current
                // layout, and it zeroes the scroll velocity afterwards; this stub reads the bounds
                // as the last layout pass left them and keeps no velocity.
                GetBounds(out float viewMin, out float viewSize, out float contentMin, out float contentSize);
                float offset = viewMin - value * (contentSize - viewSize) - contentMin;
                if (Mathf.Abs(offset) > 0.001f)
                {
                    var view = ViewRect;
                    content.position += view.TransformPoint(new Vector3(0f, offset, 0f)) - view.TransformPoint(Vector3.zero);
                }
            }
        }

        // Vertical extents of the view and the content in the view's local space.
        private void GetBounds(out float viewMin, out float viewSize, out float contentMin, out float contentSize)
        {
            var view = ViewRect;
            var viewRect = view.rect;
            viewMin = viewRect.yMin;
            viewSize = viewRect.height;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            float min = float.MaxValue, max = float.MinValue;
            foreach (var corner in corners)
            {
                float y = view.InverseTransformPoint(corner).y;
                min = Mathf.Min(min, y);
                max = Mathf.Max(max, y);
            }
            contentMin = min;
            contentSize = max - min;
        }
    }
}
