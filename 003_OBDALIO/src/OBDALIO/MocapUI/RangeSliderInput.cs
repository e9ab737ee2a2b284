/*
 * Edits a numeric range through an anchor-based slider and two text fields kept in step with each
 * other. Slider anchors run from 0 to 1 and are scaled by Multiplier into the range's units. Every
 * write goes through SetValue, which detaches the listeners, clamps and formats the value via
 * UpdateUI, stores it and reattaches them. OnValueChanged fires whenever the stored value changes,
 * while OnEndEdit fires once per finished text edit or slider drag and compares against the value
 * from before that edit.
 */
namespace OBDALIO.MocapUI
{
    using UnityEngine;
    using UnityEngine.UI;
    using Battlehub.UIControls;
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Linq;

    public class RangeSliderInput : MonoBehaviour
    {
        /// <summary>
        /// Payload for both events; OldValue and NewValue let listeners see what an edit changed,
        /// and Input identifies which control raised it.
        /// </summary>
        [Serializable]
        public class RangeSliderInputEventArgs : EventArgs
        {
            public readonly RangeSliderInput Input;
            public readonly Range OldValue;
            public readonly Range NewValue;

            public RangeSliderInputEventArgs(RangeSliderInput input, Range oldValue, Range newValue)
            {
                this.Input = input;
                this.OldValue = oldValue;
                this.NewValue = newValue;
            }
        }

        [SerializeField]
        private Range Value = new Range(0.25f, 0.75f);

        public UnityEngine.Events.UnityEvent<RangeSliderInputEventArgs> OnValueChanged;
        public UnityEngine.Events.UnityEvent<RangeSliderInputEventArgs> OnEndEdit;

        public Text Label;
        public InputField MinInputField;
        public InputField MaxInputField;
        public AnchorResizer Slider;

        public bool IsIntValue = false;
        public string Title;
        public string Format = "N2";

        public float SliderDelayedChangeDuration = 0.2f;
        /// <summary>
        /// Smallest gap enforced between Min and Max, applied only when a value is typed into a
        /// text field.
        /// </summary>
        public float MinRangeWidth = 0.01f;
        /// <summary>
        /// Scales slider anchors into values: with 10, anchors 0.25 to 0.75 read as 2.5 to 7.5, and
        /// the range is clamped to 0 to 10.
        /// </summary>
        public float Multiplier = 1.0f;

        /// <summary>
        /// Value captured at the first slider move of a drag, so OnEndEdit reports the range from
        /// before the drag rather than the last deferred commit; reset to null after each end-edit.
        /// </summary>
        private Range? _sliderOldValue = null;
        private IEnumerator _delatedSliderValueChanged;

        /// <summary>
        /// When the field check fails, no listeners are attached. Otherwise the stored value is
        /// taken from the slider's current anchors without raising an event.
        /// </summary>
        public void OnEnable()
        {
            if (!this.AreAllFieldsAssigned())
            {
                return;
            }

            if (this.IsIntValue)
            {
                this.Format = "N0";
            }

            ResumeEvents();

            SetValue(GetSliderValue(), false, false);
        }

        private void OnDisable()
        {
            SuspendEvents();

            StopDelayedSliderValueChanged();
        }

        private void SuspendEvents()
        {
            Slider.OnValueChanged.RemoveListener(OnSlider_ValueChanged);
            Slider.OnEndEdit.RemoveListener(OnSlider_EndEdit);

            MinInputField.onEndEdit.RemoveListener(OnMinInputField_EndEdit);
            MaxInputField.onEndEdit.RemoveListener(OnMaxInputField_EndEdit);
        }

        private void ResumeEvents()
        {
            Slider.OnValueChanged.AddListener(OnSlider_ValueChanged);
            Slider.OnEndEdit.AddListener(OnSlider_EndEdit);

            MinInputField.onEndEdit.AddListener(OnMinInputField_EndEdit);
            MaxInputField.onEndEdit.AddListener(OnMaxInputField_EndEdit);
        }

        private Range GetSliderValue()
        {
            return new Range(
                Slider.CurrentAnchorRect.xMin * Multiplier,
                Slider.CurrentAnchorRect.xMax * Multiplier);
        }

        private void SetSliderValue(Range value)
        {
            Rect rect = Slider.CurrentAnchorRect;

            rect.xMin = value.Min / Multiplier;
            rect.xMax = value.Max / Multiplier;

            Slider.CurrentAnchorRect = rect;
        }

        /// <summary>
        /// Clamps to 0..Multiplier and rounds when IsIntValue. Each end then round-trips through
        /// Format in the current culture, so the stored number equals the shown text: with N2,
        /// 0.256 becomes "0.26" and then 0.26. If the text fails to parse, the unrounded end is
        /// kept.
        /// </summary>
        private Range UpdateUI(Range value)
        {
            Range clampedValue = value.Clamp(0, Multiplier);
            if (IsIntValue)
            {
                clampedValue = clampedValue.Round(0);
            }

            if (float.TryParse(clampedValue.Min.ToString(Format), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out float parsedMin)) clampedValue.Min = parsedMin;
            if (float.TryParse(clampedValue.Max.ToString(Format), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out float parsedMax)) clampedValue.Max = parsedMax;

            SetSliderValue(clampedValue);

            MinInputField.text = clampedValue.Min.ToString(Format);
            MaxInputField.text = clampedValue.Max.ToString(Format);

            return clampedValue;
        }

        public Range GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Callers that need the value after clamping must read Value again, as the text handlers
        /// do. selectInput additionally calls SelectWithoutFocus on the min field.
        /// </summary>
        public void SetValue(Range value, bool invokeEvent = true, bool selectInput = false)
        {
            Range oldValue = Value;

            // Listeners are detached while UpdateUI rewrites the slider and the field texts, so
            // any events those widgets raise meanwhile reach none of the handlers here.
            SuspendEvents();

            Range newValue = UpdateUI(value);

            Value = newValue;

            if (selectInput)
            {
                MinInputField.SelectWithoutFocus();
            }

            if (Value != oldValue && invokeEvent)
            {
                OnValueChanged?.Invoke(new RangeSliderInputEventArgs(this, oldValue, newValue));
            }

            ResumeEvents();
        }

        /// <summary>
        /// Text is parsed with the current culture, and text that fails to parse falls back to the
        /// slider's min. Min is then kept at least MinRangeWidth below Max: with Max 0.75 and width
        /// 0.01, typing 0.9 yields 0.74. Pending deferred slider commits are cancelled first.
        /// </summary>
        private void OnMinInputField_EndEdit(string value)
        {
            this.StopAllCoroutines();

            Range oldValue = Value;
            Range newValue = Value;

            if (float.TryParse(value, out float result))
            {
                newValue.Min = result;
            }
            else
            {
                newValue.Min = GetSliderValue().Min;
            }

            newValue.Min = Mathf.Min(newValue.Max - MinRangeWidth, newValue.Min);

            SetValue(newValue, true, false);
            newValue = Value;
            if (newValue != oldValue)
            {
                OnEndEdit?.Invoke(new RangeSliderInputEventArgs(this, oldValue, newValue));
            }

            _sliderOldValue = null;
        }

        /// <summary>
        /// Mirrors the min handler: unparsable text falls back to the slider's max, and Max is
        /// raised to at least Min plus MinRangeWidth, so with Min 0.25 typing 0.1 yields 0.26.
        /// </summary>
        private void OnMaxInputField_EndEdit(string value)
        {
            this.StopAllCoroutines();

            Range oldValue = Value;
            Range newValue = Value;

            if (float.TryParse(value, out float result))
            {
                newValue.Max = result;
            }
            else
            {
                newValue.Max = GetSliderValue().Max;
            }

            newValue.Max = Mathf.Max(newValue.Min + MinRangeWidth, newValue.Max);

            SetValue(newValue, true, false);
            newValue = Value;

            StopDelayedSliderValueChanged();

            if (newValue != oldValue)
            {
                OnEndEdit?.Invoke(new RangeSliderInputEventArgs(this, oldValue, newValue));
            }

            _sliderOldValue = null;
        }

        /// <summary>
        /// Commits the final slider position; if no move preceded the release, the stored value
        /// serves as the old value. SetValue may raise OnValueChanged for the last step, while
        /// OnEndEdit covers the whole drag.
        /// </summary>
        private void OnSlider_EndEdit(AnchorResizer.RectEventArgs e)
        {
            if (_sliderOldValue == null)
            {
                _sliderOldValue = GetValue();
            }

            this.StopAllCoroutines();

            Range oldValue = _sliderOldValue.Value;
            Range newValue = GetSliderValue();

            SetValue(newValue, true, false);

            StopDelayedSliderValueChanged();

            if (newValue != oldValue)
            {
                OnEndEdit?.Invoke(new RangeSliderInputEventArgs(this, oldValue, newValue));
            }

            _sliderOldValue = null;
        }

        /// <summary>
        /// With a positive delay only the widgets follow the drag, and Value stays put until the
        /// coroutine commits; otherwise each move is committed immediately.
        /// </summary>
        private void OnSlider_ValueChanged()
        {
            if (_sliderOldValue == null)
            {
                _sliderOldValue = Value;
            }

            Range newValue = GetSliderValue();
            if (SliderDelayedChangeDuration > 0)
            {
                UpdateUI(newValue);
                StartDelatedSliderValueChanged();
            }
            else
            {
                SetValue(newValue, true, false);
            }
        }

        /// <summary>
        /// Commits the slider position every SliderDelayedChangeDuration seconds until it is
        /// stopped or the component is disabled; with 0.2 that is at most five OnValueChanged
        /// events per second during a drag.
        /// </summary>
        private IEnumerator OnSlider_DelayedValueChanged()
        {
            while (this.enabled)
            {
                yield return new WaitForSeconds(this.SliderDelayedChangeDuration);

                SetValue(GetSliderValue(), true, false);
            }
        }

        private void StartDelatedSliderValueChanged()
        {
            // Keeps a single coroutine running, and starts none on an inactive object, where Unity
            // cannot run coroutines.
            if (!this.gameObject.activeInHierarchy || _delatedSliderValueChanged != null)
            {
                return;
            }

            this.StartCoroutine(_delatedSliderValueChanged = OnSlider_DelayedValueChanged());
        }

        private void StopDelayedSliderValueChanged()
        {
            if (_delatedSliderValueChanged != null)
            {
                this.StopCoroutine(_delatedSliderValueChanged);
            }

            _delatedSliderValueChanged = null;
        }

        /// <summary>
        /// Editor auto-wiring: the fields are taken only when exactly two exist, the first in
        /// hierarchy order becoming min; the label is taken only when exactly one Text lies outside
        /// any InputField.
        /// </summary>
        private void Reset()
        {
            InputField[] inputFields = this.GetComponentsInChildren<InputField>();
            this.Slider = this.GetComponentInChildren<AnchorResizer>();
            if (inputFields.Length == 2)
            {
                this.MinInputField = inputFields[0];
                this.MaxInputField = inputFields[1];
            }

            Text[] texts = GetComponentsInChildren<Text>().Where(t => t.GetComponentInParent<InputField>() == null).ToArray();
            if (texts.Length == 1)
            {
                this.Label = texts[0];
            }
        }

        private void OnValidate()
        {
            if (this.Label)
            {
                this.Label.text = this.Title;
            }

            this.SetValue(this.Value, true, false);
        }
    }
}
