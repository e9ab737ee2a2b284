/*
 * Draws a frame timeline with tick marks, a draggable cursor for the current frame, an input field
 * and an mm:ss label. Its visible window is owned by a TimeRangeView, and the ITimeLineView range
 * properties forward to it. When the range view's UI changes, ticks and cursor are redrawn. Its
 * view-changed event is re-raised as this view's own. LateUpdate redraws the cursor when
 * CurrentFrame changes and the ticks when the container width changes. User-driven frame changes,
 * by mouse drag or typed value, raise OnCurrentTimeChanged.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.Mocap.View
{
    [ExecuteInEditMode]
    public class TimeLineView : ViewBase, ITimeLineView
    {
        /// <summary>
        /// The children of TicksContainer serve as tick marks, so their number caps how many ticks
        /// can be shown at once.
        /// </summary>
        RectTransform[] _ticks;
        Text[] _tickLabels;

        /// <summary>
        /// Width and frame seen at the last redraw. LateUpdate compares against them to detect
        /// changes.
        /// </summary>
        float _lastTickWidth;
        double _currentTime;

        public TimeRangeView TimeRange;

        public RectTransform Background, TicksContainer;
        public RectTransform Cursor;
        public Text CursorLabel;
        public InputField CurrenTimeInput;
        public Text CurrentTimeLabel;

        public event EventHandler OnCurrentTimeChanged;

        /// <summary>Current time</summary>
        double ITimeLineView.Time
        {
            get
            {
                // Time is a frame number, not seconds.
                return CurrentFrame;
            }

            set
            {
                CurrentFrame = value;
            }
        }


        /// <summary>Smallest time</summary>
        double ITimeLineView.MinTime
        {
            get
            {
                return TimeRange.MinTime;
            }

            set
            {
                TimeRange.MinTime = value;
            }
        }

        /// <summary>Largest time</summary>
        double ITimeLineView.MaxTime
        {
            get
            {
                return TimeRange.MaxTime;
            }

            set
            {
                TimeRange.MaxTime = value;
            }
        }

        /// <summary>Minimum of the visible time range</summary>
        double ITimeLineView.MinRange
        {
            get
            {
                return TimeRange.MinRange;
            }

            set
            {
                TimeRange.MinRange = value;
            }
        }

        /// <summary>Maximum of the visible time range</summary>
        double ITimeLineView.MaxRange
        {
            get
            {
                return TimeRange.MaxRange;
            }

            set
            {
                TimeRange.MaxRange = value;
            }
        }

        /// <summary>
        /// Maps a frame to an x position on Background, splitting the visible window into RangeSpan
        /// + 1 one-frame slots centred on the origin. Example: width 600 and window 1–120 give span
        /// 119 and slot width 5. Frame 1 lands at -300 and frame 61 at (60/120 - 0.5)·600 = 0.
        /// </summary>
        void SetTickTime(RectTransform tick, Text label, double time)
        {
            float width = Background.rect.width;
            // Each tick is one slot wide, but never narrower than 1 unit.
            double tickWidth = Math.Max(1, width / (TimeRange.RangeSpan + 1));

            tick.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (float)tickWidth);

            Vector3 position = tick.localPosition;
            position.x = (float)(((time - TimeRange.MinRange) / (TimeRange.RangeSpan + 1) - .5) * width);
            tick.localPosition = position;

            label.text = time.ToString();
        }

        void UpdateCurrentTimeUI()
        {
            SetTickTime(Cursor, CursorLabel, CurrentFrame);

            // Leaves the text alone while the user is typing in the field.
            if (!CurrenTimeInput.isFocused)
                CurrenTimeInput.text = CursorLabel.text;

            // Example: frame 7500 at 120 fps is 62.5 s, shown as "01:02".
            double seconds = CurrentFrame / FrameRate;
            CurrentTimeLabel.text = string.Format("{0:00}:{1:00}", (int)Math.Floor(seconds / 60), (int)Math.Floor(seconds) % 60);
        }

        /// <summary>
        /// Picks the smallest step in the 1, 2, 5, 10, 20, 50, … series for which range / step
        /// falls below the number of ticks. Example: range 119 with 10 ticks gives 119/10 = 11 and
        /// 119/20 = 5, so the step is 20.
        /// </summary>
        int GetTickStep()
        {
            int[] bases = new int[] { 1, 2, 5 };

            int range = (int)TimeRange.RangeSpan;

            for (int e = 0; e < 10; e++)
            {
                int factor = (int)Mathf.Pow(10, e);
                for (int i = 0; i < bases.Length; i++)
                {
                    int tickStep = bases[i] * factor;
                    if (range / tickStep < _ticks.Length)
                        return tickStep;
                }
            }

            // Reached when no step in the series qualifies, for example when there are no ticks.
            return 1;
        }

        void UpdateTicksUI()
        {
            // Caches the tick children and their labels, and rebuilds the cache whenever the
            // number of children changes.
            if (_ticks == null || _ticks.Length != TicksContainer.transform.childCount)
            {
                _ticks = TicksContainer.transform.Cast<RectTransform>().ToArray();
                _tickLabels = TicksContainer.GetComponentsInChildren<Text>(true);
            }

            double range = TimeRange.RangeSpan;
            int tickStep = GetTickStep();
            // Draws tickCount + 1 ticks. GetTickStep keeps tickCount below _ticks.Length, so the
            // indices stay in range.
            int tickCount = (int)Math.Floor(range / tickStep);

            // First multiple of the step at or after MinRange. Example: MinRange 1 with step 20
            // gives 20, and the ticks become 20, 40, …, 120.
            var firstTick = (int)Math.Ceiling((TimeRange.MinRange) / tickStep) * tickStep;

            for (int i = 0; i <= tickCount; i++)
            {
                int tickValue = firstTick + tickStep * i;

                _ticks[i].gameObject.SetActive(true);
                SetTickTime(_ticks[i], _tickLabels[i], tickValue);
            }

            // Hides the ticks not needed at this step.
            for (int i = tickCount + 1; i < _ticks.Length; i++)
            {
                _ticks[i].gameObject.SetActive(false);
            }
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
        /// Runs every frame while the left button is held. It turns the mouse x into a fraction of
        /// Background, then into a frame using the same RangeSpan + 1 slot layout as SetTickTime,
        /// clamped to the visible window. Example: window 1–120 with the mouse at the middle gives
        /// floor(0.5·120 + 1) = 61.
        /// </summary>
        IEnumerator DragCurrentTimeCursorLoop()
        {
            while (Input.GetMouseButton(0))
            {
                Vector2 localPos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(Background, Input.mousePosition, null, out localPos);

                Vector2 normalized = Rect.PointToNormalized(Background.rect, localPos);

                CurrentFrame = (Math.Floor(normalized.x * (TimeRange.RangeSpan + 1) + (TimeRange.MinRange)));
                CurrentFrame = Clamp(CurrentFrame, TimeRange.MinRange, TimeRange.MaxRange);

                // Raised on every frame of the drag, even when the frame did not change.
                OnCurrentTimeChanged?.Invoke(this, EventArgs.Empty);
                yield return null;
            }
        }

        /// <summary>
        /// The loop ends by itself when the left mouse button is released.
        /// </summary>
        public void StartDragCurrentTimeCursor()
        {
            StartCoroutine(DragCurrentTimeCursorLoop());
        }

        public void OnCurrentTimeValueChanged(double value)
        {
            CurrentFrame = value;
            OnCurrentTimeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// If parsing fails, the frame stays unchanged and no event is raised.
        /// </summary>
        public void OnCurrentTimeValueChanged()
        {
            float v;
            if (float.TryParse(CurrenTimeInput.text, out v))
            {
                OnCurrentTimeValueChanged(v);
            }
        }

        void Start()
        {
            // In the editor the class also runs (ExecuteInEditMode), so this check is skipped
            // there and only a missing TimeRange stops setup.
            if (Application.isPlaying && !this.AreFieldsAssigned(nameof(TimeRange))) return;

            if (!TimeRange) return;

            TimeRange.OnUIChanged += (sender, e) =>
            {
                UpdateTicksUI();
                UpdateCurrentTimeUI();
            };

            TimeRange.OnViewChanged += (sender, e) =>
            {
                FireOnViewChanged();
            };
        }

        private void LateUpdate()
        {
            if (!TimeRange) return;

            // Redraws the cursor whenever CurrentFrame differs from the last drawn value, whatever
            // code set it.
            if (_currentTime != CurrentFrame)
            {
                _currentTime = CurrentFrame;
                UpdateCurrentTimeUI();
            }

            // Width changes from layout or resizing relayout the ticks here. Range changes arrive
            // through OnUIChanged instead.
            if (TicksContainer.rect.width != _lastTickWidth)
            {

                _lastTickWidth = TicksContainer.rect.width;
                UpdateTicksUI();
            }
        }

        /// <summary>Currently selected frame</summary>
        public double CurrentFrame;

        /// <summary>Playback framerate</summary>
        public double FrameRate = 120;
    }
}
