/*
 * Divides a vertical container between its two children by driving their LayoutElement
 * flexibleHeight values, which a drag sets as shares of 100. Update polls the mouse every frame
 * instead of using event-system callbacks: it tracks hovering over the boundary, swaps cursors,
 * starts a drag on a left press and ends it on release. Collapse and expand animate both flexible
 * heights through one shared coroutine and deactivate a collapsed child afterwards. Awake must
 * find a LayoutElement on each child, since every other method reads the cached layouts.
 */
namespace OBDALIO.MocapUI
{
    using System.Collections;
    using OBDALIO.Unity.SDK;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// Allows resizing of two vertical UI child elements with a draggable splitter, including collapse/expand animations.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class VerticalLayoutSplitter : MonoBehaviour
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

        [Tooltip("Duration of collapse/expand animations (seconds).")]
        [SerializeField]
        private float _animationDuration = 0.2f;

        [Tooltip("Curve for smooth animations.")]
        [SerializeField]
        private AnimationCurve _animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        [Header("Interaction")]
        [Tooltip("Height in pixels of the splitter line for hover detection.")]
        [SerializeField]
        private float _splitterHeight = 10f;

        [Header("Animation")]
        [Tooltip("If true, the first child will be collapsed when the component starts.")]
        [SerializeField]
        private bool _isCollapseFirstOnStart;

        [Tooltip("If true, the second child will be collapsed when the component starts.")]
        [SerializeField]
        private bool _isCollapseSecondOnStart = false;

        [Tooltip("Default cursor when not hovering.")]
        [SerializeField]
        private CursorConfig _defaultCursor;

        private LayoutElement _firstLayout;
        private LayoutElement _secondLayout;
        private bool _isDragging;
        private bool _isHover;
        private bool _isEnter;

        // Original heights for restoring expanded state
        bool _isExpandedFirst = true;
        bool _isExpandedSecond = true;
        /// <summary>
        /// Heights that expanding restores; they are refreshed by every drag step and on release,
        /// so an expand returns to the last dragged split.
        /// </summary>
        private float _expandedHeightFirst;
        private float _expandedHeightSecond;

        /// <summary>
        /// Only one collapse or expand runs at a time. Starting another stops this one, and a
        /// stopped animation never calls its completion, so its child is not deactivated.
        /// </summary>
        private Coroutine _animationCoroutine;

        private void Awake()
        {
            _firstLayout = _firstChild.GetComponent<LayoutElement>();
            _secondLayout = _secondChild.GetComponent<LayoutElement>();

            // The designed flexible heights become the first expand targets, before any drag.
            _expandedHeightFirst = _firstLayout.flexibleHeight;
            _expandedHeightSecond = _secondLayout.flexibleHeight;
        }

        /// <summary>
        /// Collapsing on start only deactivates the child, with no animation, and leaves its
        /// flexibleHeight unchanged; if both flags are set, only the first child is collapsed.
        /// </summary>
        private void Start()
        {
            if (_isCollapseFirstOnStart)
            {
                _isExpandedFirst = false;
                _firstChild.SetGameObjectActive(false);
                return;
            }

            if (_isCollapseSecondOnStart)
            {
                _isExpandedSecond = false;
                _secondChild.SetGameObjectActive(false);
            }
        }

        private void Reset()
        {
            // Auto-wires in the editor only when there are exactly two children; a child without a
            // RectTransform is left null.
            if (this.transform.childCount != 2)
            {
                return;
            }

            this._firstChild = transform.GetChild(0) as RectTransform;
            this._secondChild = transform.GetChild(1) as RectTransform;
        }

        private void OnPointerExit()
        {
            ResetMode();
        }

        // Detect hover over splitter (simple line check)
        private void Update()
        {
            // While dragging, the hover test is skipped so the drag keeps tracking the mouse
            // outside the rect; releasing the left button ends it and stores the split.
            if (_isDragging)
            {
                if (Input.GetMouseButton(0))
                {
                    OnDrag(Input.mousePosition);
                    return;
                }
                OnPointerUp();
                return;
            }

            // A null camera matches a Screen Space Overlay canvas.
            if (!RectTransformUtility.RectangleContainsScreenPoint(transform as RectTransform, Input.mousePosition, null))
            {
                OnPointerExit();
                return;
            }

            // Check if within splitter line area
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                transform as RectTransform, Input.mousePosition, null, out var localPoint))
            {
                _isEnter = true;
                RectTransform localRect = transform as RectTransform;
                float center = 0;
                float halfHeight = _splitterHeight * 0.5f;
                // Assuming a centred pivot, adding half the height measures from the bottom edge,
                // and subtracting the second child's height gives the distance from the boundary
                // between the children. With height 400, second child 150 and pointer y -45: -45 +
                // 200 - 150 = 5, within half of a 10-pixel splitter, so it counts as hovering.
                bool inside = Mathf.Abs(localPoint.y + localRect.rect.height / 2 - _secondChild.rect.height - center) <= halfHeight;

                // Cursors are set only on entering or leaving the line, not every frame.
                if (inside && !_isHover)
                {
                    _isHover = true;
                    _hoverCursor.SetCursor(nameof(Update));
                }
                else if (!inside && _isHover)
                {
                    _isHover = false;
                    _defaultCursor.SetCursor(nameof(Update));
                }

                // GetMouseButtonDown is true only on the press frame, so a drag starts only when
                // the press lands on the line.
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

        public void OnPointerUp()
        {
            _isDragging = false;

            // Save current heights as expanded heights
            _expandedHeightFirst = _firstLayout.flexibleHeight;
            _expandedHeightSecond = _secondLayout.flexibleHeight;
        }

        /// <summary>
        /// Maps the pointer's height to the first child's share of 100, counting from the top. With
        /// children totalling 400 and local y 100: (100 + 200) / 400 = 0.75, so the first child
        /// gets 25 and the second 75. Clamp01 keeps both shares within 0 to 100 when the pointer
        /// leaves the rect.
        /// </summary>
        public void OnDrag(Vector2 mousePosition)
        {
            if (!_isDragging)
            {
                return;
            }

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                (RectTransform)this.transform, mousePosition, null, out var localPoint);

            // Calculate total height of both children combined
            float totalHeight = _firstChild.rect.height + _secondChild.rect.height;
            // Convert splitter position to percentage
            float firstNormalized = 100 * (1 - Mathf.Clamp01((localPoint.y + totalHeight * 0.5f) / totalHeight));

            // Calculate new heights
            _expandedHeightFirst = _firstLayout.flexibleHeight = firstNormalized;
            _expandedHeightSecond = _secondLayout.flexibleHeight = 100f - firstNormalized;
        }

        /// <summary>
        /// Collapses the first child with animation.
        /// </summary>
        [ContextMenu("Collapse First Child")]
        public void CollapseFirstChild()
        {
            // Targets 0 for the first child and the saved height for the second; once the
            // animation finishes, the first child is deactivated so the layout ignores it.
            if (!_firstLayout)
            {
                return;
            }

            _isExpandedFirst = false;
            if (_animationCoroutine != null)
            {
                StopCoroutine(_animationCoroutine);
            }

            _animationCoroutine = StartCoroutine(AnimateCollapseExpand(0, _expandedHeightSecond, () =>
            {
                _firstChild.gameObject.SetActive(false);  // after collapsing, deactivate the element
            }));
        }

        /// <summary>
        /// Expands the first child with animation.
        /// </summary>
        [ContextMenu("Expand First Child")]
        public void ExpandFirstChild()
        {
            if (!_firstLayout)
            {
                return;
            }

            _isExpandedFirst = true;
            // Activated before animating so the layout includes it while its height grows from its
            // current value.
            _firstChild.gameObject.SetActive(true);  // Before expanding, activate the element

            if (_animationCoroutine != null)
            {
                StopCoroutine(_animationCoroutine);
            }

            _animationCoroutine = StartCoroutine(AnimateCollapseExpand(_expandedHeightFirst, _expandedHeightSecond, null));
        }

        /// <summary>
        /// Toggles collapse state of first child.
        /// </summary>
        [ContextMenu("Toggle First Child (Expand or Collapse)")]
        public void ToggleFirstChild()
        {
            if (_isExpandedFirst)
            {
                CollapseFirstChild();
            }
            else
            {
                ExpandFirstChild();
            }
        }

        /// <summary>
        /// Collapses the second child with animation.
        /// </summary>
        [ContextMenu("Collapse Second Child")]
        public void CollapseSecondChild()
        {
            if (!_firstLayout)
            {
                return;
            }

            _isExpandedSecond = false;
            if (_animationCoroutine != null)
            {
                StopCoroutine(_animationCoroutine);
            }

            // Keeps the first child at its saved height while the second shrinks to 0.
            _animationCoroutine = StartCoroutine(AnimateCollapseExpand(_expandedHeightFirst, 0, () =>
            {
                _secondChild.gameObject.SetActive(false);  // after collapsing, deactivate the element
            }));
        }

        /// <summary>
        /// Expands the second child with animation.
        /// </summary>
        [ContextMenu("Expand Second Child")]
        public void ExpandSecondChild()
        {
            if (!_firstLayout)
            {
                return;
            }

            _isExpandedSecond = true;
            _secondChild.gameObject.SetActive(true);  // Before expanding, activate the element

            if (_animationCoroutine != null)
            {
                StopCoroutine(_animationCoroutine);
            }

            _animationCoroutine = StartCoroutine(AnimateCollapseExpand(_expandedHeightFirst, _expandedHeightSecond, null));
        }

        /// <summary>
        /// Toggles collapse state of second child.
        /// </summary>
        [ContextMenu("Toggle Second Child (Expand or Collapse)")]
        public void ToggleSecondChild()
        {
            if (_isExpandedSecond)
            {
                CollapseSecondChild();
            }
            else
            {
                ExpandSecondChild();
            }
        }

        /// <summary>
        /// Interpolates both flexible heights from their current values, so an interrupted
        /// animation continues from wherever it stopped. With 0.2 s and 0.05 s frames, the curve is
        /// sampled at about 0, 0.25, 0.5 and 0.75 before the final snap; a duration of zero or less
        /// snaps at once.
        /// </summary>
        private IEnumerator AnimateCollapseExpand(float targetFirst, float targetSecond, System.Action onComplete)
        {
            float fromFirst = _firstLayout.flexibleHeight;
            float fromSecond = _secondLayout.flexibleHeight;
            float elapsed = 0f;

            while (elapsed < _animationDuration)
            {
                float t = elapsed / _animationDuration;
                float easedT = _animationCurve.Evaluate(t);

                _firstLayout.flexibleHeight = Mathf.Lerp(fromFirst, targetFirst, easedT);
                _secondLayout.flexibleHeight = Mathf.Lerp(fromSecond, targetSecond, easedT);

                elapsed += Time.deltaTime;
                yield return null;
            }

            // Snap to final values
            _firstLayout.flexibleHeight = targetFirst;
            _secondLayout.flexibleHeight = targetSecond;

            onComplete?.Invoke();
        }

        /// <summary>
        /// Clears hover and drag state. The default cursor is restored only if one of them was set,
        /// so leaving the rect does not reset the cursor on every frame.
        /// </summary>
        private void ResetMode()
        {
            this._isEnter = false;
            if (false == (_isDragging || _isHover))
            {
                return;
            }

            this._isDragging = false;
            this._isHover = false;

            this._defaultCursor.SetCursor(nameof(ResetMode));
        }

        /// <summary>
        /// Ends any drag or hover when disabled, so the hover cursor is not left in place.
        /// </summary>
        void OnDisable()
        {
            this.ResetMode();
        }
    }
}
