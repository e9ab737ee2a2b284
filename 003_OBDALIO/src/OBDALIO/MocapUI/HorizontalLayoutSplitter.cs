/*
 * Divides the width of this RectTransform between two child elements by setting the flexibleWidth
 * of their LayoutElements, and can collapse or expand either child with an animation. Update polls
 * the mouse each frame. It tracks hover over the line where the first child ends, starts a drag on
 * a left click there and, while the button stays down, calls OnDrag to set both widths as
 * percentages that add up to 100. The last dragged widths are stored and reused when a collapsed
 * child is expanded. While either child is collapsed, hover and drag are switched off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using OBDALIO.Unity.SDK;

namespace OBDALIO.MocapUI
{
    [RequireComponent(typeof(RectTransform))]
    public class HorizontalLayoutSplitter : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("First UI element to resize.")]
        [SerializeField] 
        private RectTransform _firstChild;
        
        [Tooltip("Second UI element to resize.")]
        [SerializeField] 
        private RectTransform _secondChild;
        
        [Tooltip("Cursor configuration when hovering over the splitter.")]
        [SerializeField] 
        private CursorConfig _hoverCursor;

        [Header("Animation")]
        [Tooltip("Duration of collapse/expand animations (seconds).")]
        [SerializeField] 
        private float _animationDuration = 0.2f;
        
        [Tooltip("Curve for smooth animations.")]
        [SerializeField] 
        private AnimationCurve _animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        [Tooltip("If true, the first child will be collapsed when the component starts.")]
        [SerializeField] 
        private bool _isCollapseFirstOnStart = false;

        [Tooltip("If true, the second child will be collapsed when the component starts.")]
        [SerializeField] 
        private bool _isCollapseSecondOnStart = false;

        [Header("Interaction")]
        [Tooltip("Width in pixels of the splitter line for hover detection.")]
        [SerializeField] 
        private float _splitterWidth = 10f;
        
        [Tooltip("Default cursor when not hovering.")]
        [SerializeField] 
        private CursorConfig _defaultCursor;
        
        /// <summary>
        /// Awake reads these from the two children, so both children must have a LayoutElement.
        /// </summary>
        private LayoutElement _firstLayout;
        private LayoutElement _secondLayout;
        
        private bool _isDragging = false;
        private bool _isHover = false;
        private bool _isExpandedFirst = true;
        private bool _isExpandedSecond = true;
        private bool _isEnter = false;
        /// <summary>
        /// The expand methods restore these widths. They are set from the initial layout, on each
        /// drag frame and on each release.
        /// </summary>
        private float _expandedWidthFirst;
        private float _expandedWidthSecond;
        private Coroutine _animationCoroutine;
        
        private void Awake()
        {
            _firstLayout = _firstChild.GetComponent<LayoutElement>();
            _secondLayout = _secondChild.GetComponent<LayoutElement>();
            _expandedWidthFirst = _firstLayout.flexibleWidth;
            _expandedWidthSecond = _secondLayout.flexibleWidth;
        }

        /// <summary>
        /// When both flags are set, only the first child is collapsed. Collapsing here only
        /// deactivates the child and leaves its flexibleWidth unchanged.
        /// </summary>
        private void Start()
        {
            if (_isCollapseFirstOnStart)
            {
                _isExpandedFirst = false;
                _firstChild.SetGameObjectActive(false);
            }
            else if (_isCollapseSecondOnStart)
            {
                _isExpandedSecond = false;
                _secondChild.SetGameObjectActive(false);
            }
        }

        /// <summary>
        /// When the component is reset in the editor, the child references are filled only if there
        /// are exactly two children, taken in hierarchy order.
        /// </summary>
        private void Reset()
        {
            if (transform.childCount != 2)
                return;

            _firstChild = transform.GetChild(0) as RectTransform;
            _secondChild = transform.GetChild(1) as RectTransform;
        }

        private void OnPointerExit()
        {
            ResetMode();
        }

        private void Update()
        {
            // While either child is collapsed, any drag or hover is cancelled every frame and no
            // input is processed.
            if (!_isExpandedFirst || !_isExpandedSecond)
            {
                ResetMode();
                return;
            }

            // This branch runs before the bounds test, so a drag continues when the pointer leaves
            // the splitter and ends on the first frame the left button is up.
            if (_isDragging)
            {
                if (Input.GetMouseButton(0))
                {
                    OnDrag(Input.mousePosition);
                }
                else
                {
                    OnPointerUp();
                }
                return;
            }

            // When not dragging, check for hover and clicks
            if (!RectTransformUtility.RectangleContainsScreenPoint((RectTransform)transform, Input.mousePosition, null))
            {
                OnPointerExit();
                return;
            }

            // We are now hovering over the splitter parent (the RectTransform this script is on)

            if (RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, Input.mousePosition, null, out var localPos))
            {
                _isEnter = true;
                
                RectTransform splitterRect = transform as RectTransform;
                float targetX = 0f;
                float range = _splitterWidth * 0.5f;
                // localPos is relative to the pivot. Adding half the width gives the distance from
                // the left edge when the pivot is centred, and subtracting the first child's width
                // gives the distance to the dividing line. For example, width 800, first child 300
                // and local x -97 give |-97 + 400 - 300| = 3, within the 5 pixel range.
                bool isTouchingLine = Mathf.Abs(localPos.x + (splitterRect.rect.width / 2) - _firstChild.rect.width - targetX) <= range;
                
                // The cursor is set only when hover starts or stops, not on every frame.
                if (isTouchingLine && !_isHover)
                {
                    _isHover = true;
                    _hoverCursor.SetCursor();
                }
                else if (!isTouchingLine && _isHover)
                {
                    _isHover = false;
                    _defaultCursor.SetCursor();
                }
                
                // GetMouseButtonDown is true only in the frame of the press, so a drag starts only
                // with a press made on the line.
                if (_isHover && Input.GetMouseButtonDown(0))
                {
                    OnPointerDown();
                }
            }
        }

        public void OnPointerDown()
        {
            _isDragging = true;
        }

        /// <summary>
        /// Saves the final widths, so a later collapse and expand restores this split.
        /// </summary>
        public void OnPointerUp()
        {
            _isDragging = false;
            _expandedWidthFirst = _firstLayout.flexibleWidth;
            _expandedWidthSecond = _secondLayout.flexibleWidth;
        }

        public void OnDrag(Vector2 mousePosition)
        {
            if (!_isDragging) return;

            // Convert mouse position to local point in the splitter
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, mousePosition, null, out var localMousePos);
            
            float totalWidth = _firstChild.rect.width + _secondChild.rect.width;
            // The pointer's position across both children becomes a percentage. With children of
            // 300 each and local x 60, (60 + 300) / 600 = 0.6, which gives 60 for the first child
            // and 40 for the second. Clamping keeps the value within 0 to 100.
            float newPercent = 100 * Mathf.Clamp01((localMousePos.x + totalWidth * 0.5f) / totalWidth);

            _expandedWidthFirst = _firstLayout.flexibleWidth = newPercent;
            _expandedWidthSecond = _secondLayout.flexibleWidth = 100 - newPercent;
        }
        
        /// <summary>
        /// Stops any running animation so only one coroutine writes the widths. It then shrinks the
        /// first child to 0 while the second grows to its stored width, and deactivates the first
        /// child when done.
        /// </summary>
        [ContextMenu("Collapse First Child")]
        public void CollapseFirstChild()
        {
            if (!_firstLayout) return;

            _isExpandedFirst = false;
            if (_animationCoroutine != null) StopCoroutine(_animationCoroutine);
            _animationCoroutine = StartCoroutine(AnimateCollapseExpand(0, _expandedWidthSecond, () => _firstChild.gameObject.SetActive(false)));
        }

        /// <summary>
        /// The child is activated before the animation starts, so it is visible while it grows back
        /// to the stored widths.
        /// </summary>
        [ContextMenu("Expand First Child")]
        public void ExpandFirstChild()
        {
            if (!_firstLayout) return;

            _isExpandedFirst = true;
            _firstChild.gameObject.SetActive(true);
            if (_animationCoroutine != null) StopCoroutine(_animationCoroutine);
            _animationCoroutine = StartCoroutine(AnimateCollapseExpand(_expandedWidthFirst, _expandedWidthSecond, null));
        }

        /// <summary>
        /// Chooses collapse or expand from the stored state, not from the child's active flag.
        /// </summary>
        [ContextMenu("Toggle first Child (Expand or Collapse)")]
        public void ToggleFirstChild()
        {
            if (_isExpandedFirst)
                CollapseFirstChild();
            else
                ExpandFirstChild();
        }
        
        /// <summary>
        /// Shrinks the second child to 0 while the first returns to its stored width, then
        /// deactivates the second child.
        /// </summary>
        [ContextMenu("Collapse Second Child")]
        public void CollapseSecondChild()
        {
            if (!_firstLayout) return;

            _isExpandedSecond = false;
            if (_animationCoroutine != null) StopCoroutine(_animationCoroutine);
            _animationCoroutine = StartCoroutine(AnimateCollapseExpand(_expandedWidthFirst, 0, () => _secondChild.gameObject.SetActive(false)));
        }

        [ContextMenu("Expand Second Child")]
        public void ExpandSecondChild()
        {
            if (!_firstLayout) return;

            _isExpandedSecond = true;
            _secondChild.gameObject.SetActive(true);
            if (_animationCoroutine != null) StopCoroutine(_animationCoroutine);
            _animationCoroutine = StartCoroutine(AnimateCollapseExpand(_expandedWidthFirst, _expandedWidthSecond, null));
        }

        [ContextMenu("Toggle Second Child (Expand or Collapse)")]
        public void ToggleSecondChild()
        {
            if (!_firstLayout) return;

            if (_isExpandedSecond)
                CollapseSecondChild();
            else
                ExpandSecondChild();
        }
        
        /// <summary>
        /// Interpolates both widths from their current values, so an interrupted animation carries
        /// on from where it stopped. For example, with a duration of 0.2 s, the curve is evaluated
        /// at t = 0.5 after 0.1 s. The exact targets are set after the loop, and a duration of 0 or
        /// less jumps straight to them before onComplete runs.
        /// </summary>
        private IEnumerator AnimateCollapseExpand(float targetFirst, float targetSecond, System.Action onComplete)
        {
            float fromFirst = _firstLayout.flexibleWidth;
            float fromSecond = _secondLayout.flexibleWidth;
            float elapsed = 0f;

            while (elapsed < _animationDuration)
            {
                float t = elapsed / _animationDuration;
                float curveValue = _animationCurve.Evaluate(t);

                _firstLayout.flexibleWidth = Mathf.Lerp(fromFirst, targetFirst, curveValue);
                _secondLayout.flexibleWidth = Mathf.Lerp(fromSecond, targetSecond, curveValue);

                elapsed += Time.deltaTime;
                yield return null;
            }

            _firstLayout.flexibleWidth = targetFirst;
            _secondLayout.flexibleWidth = targetSecond;

            onComplete?.Invoke();
        }
        
        /// <summary>
        /// _isEnter is always cleared, but the cursor is reset only when there was a hover or drag.
        /// This keeps Update from applying the default cursor on every frame while the pointer is
        /// away.
        /// </summary>
        private void ResetMode()
        {
            _isEnter = false;
            
            if(!_isDragging && !_isHover)
                return;
            
            _isDragging = false;
            _isHover = false;
            _defaultCursor.SetCursor();
        }
        
        /// <summary>
        /// Keeps a drag or hover cursor from staying in place while the component is disabled.
        /// </summary>
        private void OnDisable()
        {
            ResetMode();
        }
    }
}
