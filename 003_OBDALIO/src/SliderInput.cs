/*
 * Links a slider and a text field that edit one float, keeps both displays in step, and raises
 * events that carry the old and new values. SetValue detaches the control listeners while it
 * writes, so those writes do not feed back into the handlers. A slider drag updates the display at
 * once, commits through a repeating delayed coroutine and ends in OnSlider_EndEdit; a text edit
 * commits when editing ends. ValueChanged fires on each committed change, and OnEndEdit fires once
 * per finished edit that changed the value.
 */
using System;
using OBDALIO;
using OBDALIO.Unity.SDK;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SliderInput : MonoBehaviour
{
    private SliderEndEditHandler _sliderEndEditHandler;
    /// <summary>
    /// Value when the current slider drag began; null between edits.
    /// </summary>
    private float? _sliderOldValue;
    public class SliderInputEventArgs : EventArgs
    {
        public readonly SliderInput Input;
        public readonly float OldValue;
        public readonly float NewValue;

        public SliderInputEventArgs(SliderInput input, float oldValue, float newValue)
        {
            this.Input = input;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
    }

    public event EventHandler<SliderInputEventArgs> ValueChanged;
    public event EventHandler<SliderInputEventArgs> OnEndEdit;

    public Text Label;
    public InputField InputField;
    public Slider Slider;
    public bool IsIntValue;
    public float MinValue;
    public float MaxValue = 100;
    /// <summary>
    /// Committed value after UpdateUI's rounding; read it through GetValue.
    /// </summary>
    [SerializeField]
    private float Value = 10;
    public string Title;
    public string Format = "N2";
    /// <summary>
    /// Seconds between commits while the slider is being dragged.
    /// </summary>
    public float SliderDelayedChangeDuration = 0.2f;

    void Awake()
    {
        // Adds or finds the slider's end-edit helper, which must exist before OnEnable subscribes
        // to it.
        _sliderEndEditHandler = Slider.EnsureComponent<SliderEndEditHandler>();
    }

    void OnEnable()
    {
        if (!this.AreFieldsAssigned(new[] { "Label", "InputField", "Slider" }))
            return;
        // Integer mode replaces Format, so rounding and display drop the decimals.
        if (IsIntValue) Format = "N0";
        ResumeEvents();
        // Starts from the slider's own value without raising an event.
        SetValue(Slider.value, false, false);
    }

    void OnDisable()
    {
        SuspendEvents();
    }

    private void SuspendEvents()
    {
        Slider.onValueChanged.RemoveListener(OnSlider_ValueChanged);
        if (_sliderEndEditHandler)
        {
            _sliderEndEditHandler.OnEndEdit.RemoveListener(OnSlider_EndEdit);
        }
        InputField.onEndEdit.RemoveListener(OnInputField_EndEdit);
    }

    private void ResumeEvents()
    {
        Slider.onValueChanged.AddListener(OnSlider_ValueChanged);
        if (_sliderEndEditHandler)
        {
            _sliderEndEditHandler.OnEndEdit.AddListener(OnSlider_EndEdit);
        }
        InputField.onEndEdit.AddListener(OnInputField_EndEdit);
    }

    public float GetValue()
    {
        return this.Value;
    }

    /// <summary>
    /// Rounds by a format round trip: 3.14159 with N2 prints 3.14 and parses back to 3.14. The
    /// rounded value is written to both controls and returned.
    /// </summary>
    private float UpdateUI(float value)
    {
        var finalValue = value;
        if (IsIntValue)
            finalValue = Mathf.Round(finalValue);
        finalValue = float.Parse(finalValue.ToString(this.Format));
        Slider.value = finalValue;
        InputField.text = finalValue.ToString(this.Format);
        return finalValue;
    }

    public void SetValue(double value, bool invokeEvent = true, bool selectInput = false)
    {
        SetValue((float)value, invokeEvent, selectInput);
    }

    public void SetValue (float value, bool invokeEvent = true, bool selectInput = false)
    {
        var oldValue = this.Value;
        // Listeners stay detached while the controls are written, so this does not re-enter the
        // change handlers; they are reattached after the event.
        SuspendEvents();
        var newValue = UpdateUI(value);
        this.Value = newValue;
        if (selectInput)
            InputField.SelectWithoutFocus();
        // The comparison uses the rounded value, so a value that rounds to the current one raises
        // nothing.
        if (Value != oldValue && invokeEvent)
        {
            ValueChanged?.Invoke(this, new SliderInputEventArgs(this, oldValue, newValue));
        }
        ResumeEvents();
    }

    void OnInputField_EndEdit(string value)
    {
        // Cancels any delayed slider commit so it cannot overwrite the typed value.
        StopAllCoroutines();
        _delatedSliderValueChanged = null;
        var oldValue = this.Value;
        var newValue = this.Value;
        // Text that does not parse falls back to the slider's value, which SetValue then writes
        // back into the field.
        if (float.TryParse(value, out var append))
        {
            newValue = append;
        }
        else
            newValue = Slider.value;
        SetValue(newValue);
        // Compares the parsed value, before rounding, with the value before the edit.
        if (newValue != oldValue)
        {
            OnEndEdit?.Invoke(this, new SliderInputEventArgs(this, oldValue, newValue));
        }
        this._sliderOldValue = null;
    }

    void OnSlider_EndEdit()
    {
        StopAllCoroutines();
        _delatedSliderValueChanged = null;
        // A press without a drag records no start value; the current value stands in for it.
        var oldValue = this._sliderOldValue ?? this.Value;
        var newValue = Slider.value;
        SetValue(newValue);
        if (newValue != oldValue)
        {
            OnEndEdit?.Invoke(this, new SliderInputEventArgs(this, oldValue, newValue));
        }
        this._sliderOldValue = null;
    }

    /// <summary>
    /// Shows the dragged value at once but leaves Value unchanged; the first change of a drag
    /// records the starting value.
    /// </summary>
    void OnSlider_ValueChanged(float value)
    {
        if (_sliderOldValue == null)
        {
            _sliderOldValue = Value;
        }
        UpdateUI(value);
        StartDelatedSliderValueChanged();
    }

    private IEnumerator _delatedSliderValueChanged;
    /// <summary>
    /// Commits the slider's value every SliderDelayedChangeDuration seconds while the component is
    /// enabled, so 0.2 gives up to five ValueChanged events per second. The end-edit handlers stop
    /// it.
    /// </summary>
    private IEnumerator OnSlider_DelayedValueChanged()
    {
        while(this.enabled)
        {
            yield return new WaitForSeconds(SliderDelayedChangeDuration);
            SetValue(Slider.value);
        }
    }

    private void StartDelatedSliderValueChanged()
    {
        // Keeps at most one coroutine running and starts none on an inactive object, where
        // StartCoroutine cannot run.
        if (!gameObject.activeInHierarchy || _delatedSliderValueChanged != null)
            return;
        StartCoroutine(_delatedSliderValueChanged = OnSlider_DelayedValueChanged());
    }

    private void StopDelayedSliderValueChanged()
    {
        if (_delatedSliderValueChanged != null)
        {
            StopCoroutine(_delatedSliderValueChanged);
        }
        _delatedSliderValueChanged = null;
    }

    /// <summary>
    /// Editor wiring: on an input field or slider, the partner control is searched under this
    /// object's parent; otherwise all three controls are searched among this object's children.
    /// </summary>
    private void Reset()
    {
        if ((InputField = this.GetComponent<InputField>()))
        {
            Slider = this.transform.parent.GetComponentInChildren<Slider>();
        }
        else if ((Slider = this.GetComponent<Slider>()))
        {
            InputField = this.transform.parent.GetComponentInChildren<InputField>();
        }
        else
        {
            Label = this.GetComponentInChildren<Text>();
            Slider = this.GetComponentInChildren<Slider>();
            InputField = this.GetComponentInChildren<InputField>();
        }
    }

    /// <summary>
    /// Pushes Title and the range into the controls whenever inspector values change, then
    /// reapplies Value, which may raise ValueChanged.
    /// </summary>
    void OnValidate()
    {
        if (Label) Label.text = Title;
        if (Slider)
        {
            Slider.minValue = MinValue;
            Slider.maxValue = MaxValue;
        }
        SetValue(Value);
    }
}
