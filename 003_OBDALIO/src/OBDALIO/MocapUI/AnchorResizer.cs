/*
 * Lets the user move or resize a UI element by dragging it, changing its anchorMin and anchorMax
 * within its parent rather than its pixel size. While the pointer hovers, Update picks a drag mode
 * from how near the pointer is to each edge, and sets a matching cursor and tint. A press records
 * the starting pointer position and anchors. Each later frame of the drag, Update calls OnDrag,
 * which recomputes the anchors from the total offset since the press. Releasing ends the drag and
 * reports the old and new anchor rectangles through OnEndEdit.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using OBDALIO.Unity.SDK;

namespace OBDALIO.MocapUI
{
    [RequireComponent(typeof(Image))]
    public class AnchorResizer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        [Header("Size Constraints")]
        [Tooltip("Minimum size of the UI element in anchor space (0-1).")]
        public Vector2 MinSize = new Vector2(0.1f, 0.1f);

        [Header("Interaction")]
        [Tooltip("Width in pixels to activate resize edges.")]
        public bool EnableVertical = true;
        [Tooltip("Width in pixels to activate resize edges.")]
        public bool EnableHorizontal = true;
        [Tooltip("Width in pixels to activate resize edges.")]
        public float EdgeWidthPixels = 10f;

        [Header("Colors")]
        [Tooltip("Default color when idle.")]
        public Color NormalColor = Color.white;
        [Tooltip("Color when hovered.")]
        public Color HoverColor = Color.yellow;
        [Tooltip("Color when dragging.")]
        public Color DragColor = Color.red;

        [Header("Events")]
        [Tooltip("Invoked when editing starts (pointer down).")]
        public UnityEvent OnBeginEdit;
        [Tooltip("Invoked whenever the anchor values change during drag.")]
        public UnityEvent OnValueChanged;
        [Tooltip("Invoked when editing ends (pointer up).")]
        public UnityEvent<RectEventArgs> OnEndEdit;

        [Header("Cursors")]
        [Tooltip("Default Cursor.")]
        public CursorConfig DefaultCursor;
        [Tooltip("Cursor for horizontal resizing.")]
        public CursorConfig HorizontalCursor;
        [Tooltip("Cursor for vertical resizing.")]
        public CursorConfig VerticalCursor;
        [Tooltip("Cursor for diagonal resizing (left-top / right-bottom).")]
        public CursorConfig DiagonalCursor1;
        [Tooltip("Cursor for diagonal resizing (right-top / left-bottom).")]
        public CursorConfig DiagonalCursor2;
        [Tooltip("Cursor for moving the UI element.")]
        public CursorConfig MoveCursor;

        /// <summary>
        /// Event payload for OnEndEdit: the anchor rectangle at the press and the one at release,
        /// each built by CurrentAnchorRect.
        /// </summary>
        public class RectEventArgs : EventArgs
        {
            public readonly Rect OldValue;
            public readonly Rect NewValue;

            public RectEventArgs(Rect oldValue, Rect newValue)
            {
                OldValue = oldValue;
                NewValue = newValue;
            }
        }

        private Image _image;
        private RectTransform _rectTransform;
        private Canvas _canvas;
        /// <summary>
        /// Update sets this during hover and OnDrag only reads it, so a drag keeps the mode that
        /// was under the pointer when it began.
        /// </summary>
        private DragMode _dragMode = DragMode.None;

        private bool _isDragging = false;
        private bool _isHover = false;

        /// <summary>
        /// OnPointerDown captures the pointer position and anchors. OnDrag always offsets from
        /// these, so clamping in one frame does not build up over later frames.
        /// </summary>
        private Vector2 _initialMousePos;
        private Vector2 _initialMinAnchor;
        private Vector2 _initialMaxAnchor;

        /// <summary>
        /// The same starting anchors in Rect form, passed as OldValue to OnEndEdit.
        /// </summary>
        private Rect _initAnchorRect;

        /// <summary>
        /// Anchors as a Rect whose position is anchorMin and whose size is anchorMax minus
        /// anchorMin. For example, anchorMin (0.2, 0.1) and anchorMax (0.6, 0.5) give Rect(0.2,
        /// 0.1, 0.4, 0.4). The getter returns default when the transform is not a RectTransform.
        /// </summary>
        public Rect CurrentAnchorRect
        {
            get
            {
                if (transform is RectTransform t)
                    return ToRect(t.anchorMin, t.anchorMax);

                return default;
            }
            set
            {
                if (transform is RectTransform t)
                {
                    t.anchorMin = value.min;
                    t.anchorMax = value.max;
                }
                else
                {
                    this.LogError("Could not set CurrentAnchorRect. RectTransform is null.");
                }
            }
        }

        /// <summary>
        /// Caches the required Image, the RectTransform and the nearest parent Canvas, whose
        /// scaleFactor OnDrag uses. When there is no Canvas, OnDrag uses a factor of 1.
        /// </summary>
        private void Awake()
        {
            _image = GetComponent<Image>();
            _rectTransform = GetComponent<RectTransform>();
            _canvas = GetComponentInParent<Canvas>();
        }

        /// <summary>
        /// Ends any drag and restores the cursor and colour, so a disabled element does not leave a
        /// resize cursor behind.
        /// </summary>
        private void OnDisable()
        {
            ResetState();
        }

        private Rect ToRect(Vector2 min, Vector2 max)
        {
            return new Rect(min, max - min);
        }

        private enum DragMode
        {
            None,
            Move,
            ResizeLeft,
            ResizeRight,
            ResizeTop,
            ResizeBottom,
            ResizeCornerTopLeft,
            ResizeCornerTopRight,
            ResizeCornerBottomLeft,
            ResizeCornerBottomRight,
        }

        /// <summary>
        /// Cancels hover and drag, and restores the default cursor and the normal colour. OnDisable
        /// and OnPointerExit call it.
        /// </summary>
        void ResetState()
        {
            _isHover = false;
            _isDragging = false;
            DefaultCursor.SetCursor();
            _dragMode = DragMode.None;
            _image.color = NormalColor;
        }

        /// <summary>
        /// Applies the cursor only when the mode actually changes, so Update, which runs every
        /// frame while hovering, does not set the cursor again on every frame.
        /// </summary>
        private void SetMode(DragMode newMode, CursorConfig cursor)
        {
            if (_dragMode == newMode) return;
            _dragMode = newMode;
            cursor.SetCursor();
        }

        private void Update()
        {
            // If dragging, update the anchors based on the current mouse position
            if (_isDragging)
            {
                // While dragging, hover detection is skipped, so the mode and cursor stay fixed
                // for the whole drag.
                OnDrag(Input.mousePosition);
                return;
            }

            // Only a hovered element tests its edges. The null camera maps screen points as for a
            // Screen Space - Overlay canvas.
            if (!_isHover || _isDragging || !RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, Input.mousePosition, null, out var localPos))
            {
                return;
            }
            
            // Half of the element size, used to locate the edges around the pivot
            Vector2 size = _rectTransform.rect.size * 0.5f;

            // Each flag is true when the pointer is within EdgeWidthPixels of that edge and its
            // axis is enabled. For a 200 by 100 rect centred on its pivot, local x = -95 gives
            // |-95 + 100| = 5 < 10, so isLeft is true.
            bool isLeft = Mathf.Abs(localPos.x + size.x) < EdgeWidthPixels && EnableHorizontal;
            bool isRight = Mathf.Abs(localPos.x - size.x) < EdgeWidthPixels && EnableHorizontal;
            bool isTop = Mathf.Abs(localPos.y - size.y) < EdgeWidthPixels && EnableVertical;
            bool isBottom = Mathf.Abs(localPos.y + size.y) < EdgeWidthPixels && EnableVertical;

            // Corners are tested before single edges, so a point near two edges picks the diagonal
            // mode. Anywhere else inside the element means Move.
            if (isLeft && isTop)
            {
                SetMode(DragMode.ResizeCornerTopLeft, DiagonalCursor1);
            }
            else if (isRight && isTop)
            {
                SetMode(DragMode.ResizeCornerTopRight, DiagonalCursor2);
            }
            else if (isLeft && isBottom)
            {
                SetMode(DragMode.ResizeCornerBottomLeft, DiagonalCursor2);
            }
            else if (isRight && isBottom)
            {
                SetMode(DragMode.ResizeCornerBottomRight, DiagonalCursor1);
            }
            else if (isLeft)
            {
                SetMode(DragMode.ResizeLeft, HorizontalCursor);
            }
            else if (isRight)
            {
                SetMode(DragMode.ResizeRight, HorizontalCursor);
            }
            else if (isTop)
            {
                SetMode(DragMode.ResizeTop, VerticalCursor);
            }
            else if (isBottom)
            {
                SetMode(DragMode.ResizeBottom, VerticalCursor);
            }
            else
            {
                SetMode(DragMode.Move, MoveCursor);
            }

            // Holding the left button tints the element with DragColor. Otherwise edges show
            // HoverColor and the interior keeps NormalColor.
            if (Input.GetMouseButton(0))
            {
                _image.color = DragColor;

            }
            else
            {
                _image.color = _dragMode == DragMode.Move ? NormalColor : HoverColor;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHover = true;
        }

        /// <summary>
        /// Exits are ignored during a drag, so the drag continues while the pointer is outside the
        /// element.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if(_isDragging) return;
            ResetState();
        }

        /// <summary>
        /// Starts a drag in whatever mode the last hover frame chose. It stores the start pointer
        /// position and anchors for OnDrag before raising OnBeginEdit.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            _isDragging = true;
            _initialMousePos = eventData.position;
            _initialMinAnchor = _rectTransform.anchorMin;
            _initialMaxAnchor = _rectTransform.anchorMax;

            _initAnchorRect = CurrentAnchorRect;
            OnBeginEdit?.Invoke();
        }

        /// <summary>
        /// Clears the mode so the next hovered Update picks one again and, through SetMode,
        /// reapplies a cursor. The cursor and the hover flag are otherwise left as they are.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_isDragging) return;

            _isDragging = false;
            _dragMode = DragMode.None;
            _image.color = NormalColor;
            
            OnEndEdit?.Invoke(new RectEventArgs(_initAnchorRect, CurrentAnchorRect));
        }

        /// <summary>
        /// Clamps each component to the 0 to 1 anchor range separately.
        /// </summary>
        public Vector2 Clamp01(Vector2 value)
        {
            return new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
        }

        /// <summary>
        /// Recomputes the anchors from the offset between mousePosition and the press position,
        /// using the mode set during hover. It reads the parent as a RectTransform, so the element
        /// must sit under one. Raises OnValueChanged on every call, even when the anchors end up
        /// unchanged.
        /// </summary>
        public void OnDrag(Vector2 mousePosition)
        {
            _isDragging = true;

            var parent = _rectTransform.parent as RectTransform;

            // 1. Convert mouse delta to normalized coordinates (0-1)
            var canvasRect = parent.rect;
            // Dividing by the canvas scaleFactor turns screen pixels into canvas units, which are
            // the units of the parent rect size used next.
            Vector2 delta = (mousePosition - _initialMousePos) / (_canvas != null ? _canvas.scaleFactor : 1f);
            // Pixel delta, converted to canvas units, divided by parent size. For example, a 100
            // unit drag in an 800 unit wide parent moves the anchors by 0.125.
            Vector2 normalizedDelta = delta / canvasRect.size;

            // 2. Calculate new anchors based on drag mode
            Vector2 newMinAnchor = _initialMinAnchor;
            Vector2 newMaxAnchor = _initialMaxAnchor;
            
            // A disabled axis gets a zero offset, so neither moving nor resizing changes the
            // anchors along it.
            if (!EnableHorizontal)
            {
                normalizedDelta.x = 0;
            }

            if (!EnableVertical)
            {
                normalizedDelta.y = 0;
            }

            switch (_dragMode)
            {
                // Move shifts both corners by the same offset, keeping the size. Bounds are
                // applied in step 3.
                case DragMode.Move:
                    newMinAnchor += normalizedDelta;
                    newMaxAnchor += normalizedDelta;
                    break;
                // Each resized edge is clamped between the parent border and the opposite edge
                // less MinSize. For example, with min x 0.2, max x 0.5 and MinSize x 0.1, a 0.35
                // offset on the left edge gives 0.55, which is clamped to 0.4.
                case DragMode.ResizeLeft:
                    newMinAnchor.x = Mathf.Clamp(_initialMinAnchor.x + normalizedDelta.x, 0, newMaxAnchor.x - MinSize.x);
                    break;
                case DragMode.ResizeRight:
                    newMaxAnchor.x = Mathf.Clamp(_initialMaxAnchor.x + normalizedDelta.x, newMinAnchor.x + MinSize.x, 1);
                    break;
                case DragMode.ResizeTop:
                    newMaxAnchor.y = Mathf.Clamp(_initialMaxAnchor.y + normalizedDelta.y, newMinAnchor.y + MinSize.y, 1);
                    break;
                case DragMode.ResizeBottom:
                    newMinAnchor.y = Mathf.Clamp(_initialMinAnchor.y + normalizedDelta.y, 0, newMaxAnchor.y - MinSize.y);
                    break;
                // Corner modes apply the same clamps to one x edge and one y edge.
                case DragMode.ResizeCornerTopLeft:
                    newMinAnchor.x = Mathf.Clamp(_initialMinAnchor.x + normalizedDelta.x, 0, newMaxAnchor.x - MinSize.x);
                    newMaxAnchor.y = Mathf.Clamp(_initialMaxAnchor.y + normalizedDelta.y, newMinAnchor.y + MinSize.y, 1);
                    break;
                case DragMode.ResizeCornerTopRight:
                    newMaxAnchor.x = Mathf.Clamp(_initialMaxAnchor.x + normalizedDelta.x, newMinAnchor.x + MinSize.x, 1);
                    newMaxAnchor.y = Mathf.Clamp(_initialMaxAnchor.y + normalizedDelta.y, newMinAnchor.y + MinSize.y, 1);
                    break;
                case DragMode.ResizeCornerBottomLeft:
                    newMinAnchor.x = Mathf.Clamp(_initialMinAnchor.x + normalizedDelta.x, 0, newMaxAnchor.x - MinSize.x);
                    newMinAnchor.y = Mathf.Clamp(_initialMinAnchor.y + normalizedDelta.y, 0, newMaxAnchor.y - MinSize.y);
                    break;
                case DragMode.ResizeCornerBottomRight:
                    newMaxAnchor.x = Mathf.Clamp(_initialMaxAnchor.x + normalizedDelta.x, newMinAnchor.x + MinSize.x, 1);
                    newMinAnchor.y = Mathf.Clamp(_initialMinAnchor.y + normalizedDelta.y, 0, newMaxAnchor.y - MinSize.y);
                    break;
            }

            // 3. Clamp to canvas bounds
            Vector2 elementSize = _rectTransform.anchorMax - _rectTransform.anchorMin;

            // An element pushed past a parent border is pinned against that border, keeping the
            // size of the anchors currently applied, that is, the previous frame's result. For
            // example, size x 0.3 and new min x -0.05 give anchors 0 and 0.3.
            if (newMinAnchor.x < 0)
            {
                newMinAnchor.x = 0;
                newMaxAnchor.x = elementSize.x;
            }
            else if (newMaxAnchor.x > 1)
            {
                newMinAnchor.x = 1 - elementSize.x;
                newMaxAnchor.x = 1;
            }

            if (newMinAnchor.y < 0)
            {
                newMinAnchor.y = 0;
                newMaxAnchor.y = elementSize.y;
            }
            else if (newMaxAnchor.y > 1)
            {
                newMinAnchor.y = 1 - elementSize.y;
                newMaxAnchor.y = 1;
            }

            // 4. Apply anchors
            _rectTransform.anchorMin = newMinAnchor;
            _rectTransform.anchorMax = newMaxAnchor;
            
            OnValueChanged?.Invoke();
        }
    }
}
