/*
 * Lets the user choose a visible window [MinRange, MaxRange] inside an overall span [MinTime,
 * MaxTime]. It is drawn as a bar over Background, with edge labels and four input fields. Update
 * compares the values and the background width with the last seen ones. On any change, UpdateUI
 * normalises the values, lays out the bar and fields, and raises OnUIChanged, which TimeLineView
 * uses to redraw. Values change through the fields' end-edit handlers, through drag coroutines on
 * the bar or its ends, or by direct assignment. User edits raise OnViewChanged. Tab and Shift+Tab
 * cycle through the fields.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.Mocap.View
{
    [ExecuteInEditMode]
    public class TimeRangeView : ViewBase
    {
        /// <summary>
        /// Width and values at the last layout. Any difference triggers UpdateUI.
        /// </summary>
        float _prevWidth;
        Vector4 _prevValues;

        public RectTransform Background;
        public RectTransform Range;
        public Text MinRangeLabel, MaxRangeLabel;
        public InputField MinTimeInput, MaxTimeInput, MinRangeInput, MaxRangeInput;
        public event EventHandler OnUIChanged;

        void FireOnUIChanged()
        {
            OnUIChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Packs the four values into one vector so Update can compare them in one step. The
        /// comparison therefore works at float precision.
        /// </summary>
        Vector4 _currentValues
        {
            get
            {
                return new Vector4((float)MinRange, (float)MaxRange, (float)MinTime, (float)MaxTime);
            }
        }

        // The overall timerange.
        public double MinTime = 1, MaxTime = 200;

        // The time range visible and movable by the user
        public double MinRange = 1, MaxRange = 120;

        // The minimum width of the time range slider
        public double MinRangeWidth = 48;
        /// <summary>
        /// Length of the overall span. The drag coroutines use it to convert pixels to time.
        /// </summary>
        public double TimeSpan
        {
            get
            {
                return MaxTime - MinTime;
            }
        }

        /// <summary>
        /// Length of the visible window. TimeLineView lays out RangeSpan + 1 frame slots from it.
        /// </summary>
        public double RangeSpan
        {
            get
            {
                return MaxRange - MinRange;
            }
        }

        InputField[] GetInputFields()
        {
            // This order sets the Tab order: MinTime, MinRange, MaxRange, MaxTime.
            return new InputField[] { MinTimeInput, MinRangeInput, MaxRangeInput, MaxTimeInput };
        }

        /// <summary>
        /// Puts the larger value in max and keeps min at least 1 below it. Example: (10, 5) becomes
        /// (5, 10), and (7, 7) becomes (6, 7).
        /// </summary>
        void ValidateRange(ref double min, ref double max)
        {
            double newMax = Math.Max(min, max);
            double newMin = Math.Min(Math.Min(min, max), newMax - 1);
            min = newMin;
            max = newMax;
        }

        void RemoveInputListeners()
        {
            foreach (var input in GetInputFields())
            {
                input.onEndEdit.RemoveAllListeners();
            }
        }

        void AddInputListeners()
        {
            MinTimeInput.onEndEdit.AddListener(OnMinTimeValueChanged);
            MaxTimeInput.onEndEdit.AddListener(OnMaxTimeValueChanged);
            MinRangeInput.onEndEdit.AddListener(OnMinRangeValueChanged);
            MaxRangeInput.onEndEdit.AddListener(OnMaxRangeValueChanged);
        }

        public void UpdateUI()
        {
            // RemoveAllListeners also drops any onEndEdit listeners added elsewhere. Only the four
            // handlers come back in AddInputListeners.
            RemoveInputListeners();

            ValidateRange(ref MinTime, ref MaxTime);
            ValidateRange(ref MinRange, ref MaxRange);

            // Widens the overall span so it contains the visible window.
            MinTime = Math.Min(MinTime, MinRange);
            MaxTime = Math.Max(MaxTime, MaxRange);

            double totalTimeSpan = MaxTime - MinTime;
            // The bar width is the visible share of the background, but at least MinRangeWidth.
            // Example: span 1–200 (199), window 1–120 (119), background 400 give 119/199·400 ≈
            // 239.2.
            double visibleTimeRatio = (MaxRange - MinRange) / totalTimeSpan;
            Vector2 rangeSize = Range.sizeDelta;
            rangeSize.x = (float)Math.Max(MinRangeWidth, visibleTimeRatio * Background.rect.width);

            Range.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rangeSize.x);

            float minRangeLabelWidth = MinRangeLabel.rectTransform.rect.width;
            float maxRangeLabelWidth = MaxRangeLabel.rectTransform.rect.width;

            // The bar's width beyond its minimum decides which labels show. The min label needs
            // room for itself, and the max label needs room for both.
            var rangeSlackWidth = Range.rect.width - MinRangeWidth;

            MinRangeLabel.enabled = rangeSlackWidth >= minRangeLabelWidth;
            MaxRangeLabel.enabled = rangeSlackWidth >= minRangeLabelWidth + maxRangeLabelWidth;

            Vector3 pos = Range.localPosition;
            // Maps the window's midpoint onto Background, subtracts half the bar width, then
            // clamps. With the numbers above: midpoint offset 59.5, (59.5/199 - 0.5)·400 ≈ -80.4,
            // minus 119.6 gives ≈ -200, which equals -width/2.
            pos.x = (float)((MinRange - MinTime + RangeSpan / 2) / totalTimeSpan - .5f) * Background.rect.width - Range.rect.width / 2;
            pos.x = (float)Clamp(pos.x, -Background.rect.width / 2, Background.rect.width / 2 - MinRangeWidth);
            Range.localPosition = pos;

            MinRangeLabel.text = ((int)Math.Round(MinRange)).ToString();
            MaxRangeLabel.text = ((int)Math.Round(MaxRange)).ToString();

            // Fields with focus keep the user's text.
            if (!MinTimeInput.isFocused)
                MinTimeInput.text = MinTime.ToString();

            if (!MaxTimeInput.isFocused)
                MaxTimeInput.text = MaxTime.ToString();

            if (!MinRangeInput.isFocused)
                MinRangeInput.text = MinRange.ToString();

            if (!MaxRangeInput.isFocused)
                MaxRangeInput.text = MaxRange.ToString();

            AddInputListeners();
            // Raised after every relayout, so listeners redraw against the normalised values.
            FireOnUIChanged();
        }

        void NavigateInputs()
        {
            // Acts only in the frame Tab is pressed, and only while one of the four fields has
            // focus.
            if (!Input.GetKeyDown(KeyCode.Tab)) return;

            var inputs = GetInputFields();
            if (inputs.Any(i => i.isFocused))
            {
                int sign = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? -1 : 1;
                var focused = inputs.First(i => i.isFocused);
                var index = Array.IndexOf(inputs, focused);

                // Adding inputs.Length before the modulo wraps at both ends. Example: Shift+Tab
                // from index 0 gives (0 - 1 + 4) % 4 = 3, MaxTimeInput.
                inputs[(index + sign + inputs.Length) % inputs.Length].Select();
            }
        }

        /// <summary>
        /// Moves the window without changing its length. The new start is the start value plus
        /// mouse travel times time per pixel, rounded to whole frames and clamped so the window
        /// stays inside the overall span. Example: 199 over 400 px is ≈ 0.5 per pixel, so a 40 px
        /// drag shifts the window by ≈ 20.
        /// </summary>
        IEnumerator DragRange()
        {

            float startX = Input.mousePosition.x;
            // The scale is fixed at drag start and measured against the full span, because the bar
            // moves across the whole background.
            double timePerPixel = TimeSpan / Background.rect.width;

            double startMinRange = MinRange;
            double startMaxRange = MaxRange;

            double rangeSpan = RangeSpan;

            while (Input.GetMouseButton(0))
            {
                float dragDistance = Input.mousePosition.x - startX;
                MinRange = Math.Round(Clamp(startMinRange + dragDistance * timePerPixel,
                                    MinTime,
                                    MaxTime - rangeSpan));
                MaxRange = MinRange + rangeSpan;
                // Only the values change here. The layout follows on the next Update through its
                // change check.
                FireOnViewChanged();
                yield return null;
            }
        }

        /// <summary>
        /// Moves only the start edge, keeping it between MinTime and one frame before MaxRange.
        /// </summary>
        IEnumerator DragMinRange()
        {

            float startX = Input.mousePosition.x;
            double timePerPixel = TimeSpan / Background.rect.width;

            double startMinRange = MinRange;

            while (Input.GetMouseButton(0))
            {
                float dragDistance = Input.mousePosition.x - startX;
                MinRange = Math.Round(Clamp(startMinRange + dragDistance * timePerPixel,
                                            MinTime,
                                            MaxRange - 1));

                FireOnViewChanged();
                yield return null;
            }
        }

        /// <summary>
        /// Moves only the end edge, keeping it between one frame after MinRange and MaxTime.
        /// </summary>
        IEnumerator DragMaxRange()
        {

            float startX = Input.mousePosition.x;
            double timePerPixel = TimeSpan / Background.rect.width;
            double startMaxRange = MaxRange;

            while (Input.GetMouseButton(0))
            {
                float dragDistance = Input.mousePosition.x - startX;
                MaxRange = Math.Round(Clamp(startMaxRange + dragDistance * timePerPixel,
                                            MinRange + 1,
                                            MaxTime));
                FireOnViewChanged();
                yield return null;
            }
        }

        public void StartDraggingMinRange()
        {
            StartCoroutine(DragMinRange());
        }

        public void StartDraggingMaxRange()
        {
            StartCoroutine(DragMaxRange());
        }

        public void StartDraggingRange()
        {
            StartCoroutine(DragRange());
        }

        static double Clamp(double v, double min, double max)
        {
            if (v < min)
                return min;

            if (v > max)
                return max;

            return v;
        }

        /// <summary>
        /// Sets MinTime and pushes the other values so the window stays inside the span with a
        /// length of at least 1. Example: MinTime 150 with MaxTime 200 and window 1–120 gives
        /// window 150–151. A parse failure changes nothing but still raises OnViewChanged.
        /// </summary>
        public void OnMinTimeValueChanged(string sValue)
        {
            float fValue;
            if (float.TryParse(sValue, out fValue))
            {
                MinTime = fValue;
                MaxTime = Math.Max(MaxTime, MinTime + 1);

                MinRange = Math.Max(MinTime, MinRange);
                MaxRange = Clamp(MaxRange, MinRange + 1, MaxTime);
            }

            FireOnViewChanged();
        }

        /// <summary>
        /// Shrinking MaxTime pulls the window in. Example: MaxTime 50 with window 1–120 gives
        /// MaxRange 50 and leaves MinRange at 1.
        /// </summary>
        public void OnMaxTimeValueChanged(string sValue)
        {

            float fValue;
            if (float.TryParse(sValue, out fValue))
            {
                MaxTime = fValue;
                MinTime = Math.Min(MinTime, MaxTime - 1);

                MaxRange = Math.Min(MaxTime, MaxRange);
                MinRange = Clamp(MinRange, MinTime, MaxRange - 1);
            }

            FireOnViewChanged();
        }

        /// <summary>
        /// Range edits grow the overall span instead of being clamped by it. Example: MinRange 250
        /// with window 1–120 in 1–200 gives MaxRange 251 and MaxTime 251.
        /// </summary>
        public void OnMinRangeValueChanged(string sValue)
        {
            float fValue;
            if (float.TryParse(sValue, out fValue))
            {
                MinRange = fValue;
                MaxRange = Math.Max(MaxRange, MinRange + 1);

                MinTime = Math.Min(MinTime, MinRange);
                MaxTime = Math.Max(MaxTime, MaxRange);
            }

            FireOnViewChanged();
        }

        /// <summary>
        /// Mirrors the min-range handler: MinRange is pushed below the new MaxRange, and the span
        /// grows to contain the window.
        /// </summary>
        public void OnMaxRangeValueChanged(string sValue)
        {
            float fValue;
            if (float.TryParse(sValue, out fValue))
            {
                MaxRange = fValue;
                MinRange = Math.Min(MinRange, MaxRange - 1);

                MinTime = Math.Min(MinTime, MinRange);
                MaxTime = Math.Max(MaxTime, MaxRange);
            }

            FireOnViewChanged();
        }

        void Update()
        {
            // Polling keeps the layout in step with values set from anywhere, including in the
            // editor.
            if (_currentValues != _prevValues || _prevWidth != Background.rect.width)
            {
                _prevValues = _currentValues;
                _prevWidth = Background.rect.width;
                UpdateUI();
            }

            NavigateInputs();
        }
    }
}
