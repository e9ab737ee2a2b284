/*
 * Lets the pointer drag a RectTransform while keeping it inside a bounding rect. Awake picks the
 * target, and Start finds the parent Canvas, its camera and the default bounds. OnPointerDown
 * records the target's anchored position and the pointer in the parent's local space. OnDrag adds
 * the pointer's movement since then and clamps the result.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
///  UI utility for draggable panels
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class DraggableUI : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    [Tooltip("Optional override for the bounding parent RectTransform. If null, the component searches up the Canvas hierarchy.")]
    [SerializeField]
    private RectTransform _parentBounds;

    [Tooltip("The RectTransform of the UI element to move. Defaults to the current RectTransform if null.")]
    [SerializeField]
    private RectTransform _target;

    /// <summary>
    /// Both start values are in the local space of the target's parent.
    /// </summary>
    private Vector2 _initalAnchorPosition;
    private Vector2 _initialMousePosition;

    private RectTransform _canvasRectTransform;
    private Camera _uiCamera;


    void Awake()
    {
        if (_target == null)
            _target = GetComponent<RectTransform>();
    }

    void Start()
    {
        Canvas canvas = _target.GetComponentInParent<Canvas>();

        if (canvas == null)
        {
            Debug.LogError("DraggableUI requires a Canvas in its parent hierarchy.");
            // Disabling the component stops the drag handlers from working when there is no canvas
            // to convert points against.
            enabled = false;
            return;
        }

        _canvasRectTransform = canvas.GetComponent<RectTransform>();
        // Screen Space - Camera canvases convert screen points through their world camera. Every
        // other render mode passes null here.
        _uiCamera = (canvas.renderMode == RenderMode.ScreenSpaceCamera) ? canvas.worldCamera : null;

        if (_parentBounds == null)
            _parentBounds = _canvasRectTransform;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // If the press cannot be converted into the target's parent space, the previous drag origin is kept.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle((_target.parent as RectTransform), eventData.position, _uiCamera, out Vector2 localMousePos))
        {
            _initalAnchorPosition = _target.anchoredPosition;
            _initialMousePosition = localMousePos;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle((_target.parent as RectTransform), eventData.position, _uiCamera, out Vector2 currentMousePosition))
            return;

        // Both points are in the parent's local space, so the delta adds directly to the anchored
        // position. For example, anchored (10,0) with the pointer moving from (100,50) to (130,40)
        // gives a delta of (30,-10) and a target of (40,-10).
        Vector2 delta = currentMousePosition - _initialMousePosition;
        Vector2 targetPosition = _initalAnchorPosition + delta;

        // clamp target position to ensure target remains inside view bounds
        _target.anchoredPosition = ClampAnchoredPosition(targetPosition);
    }

    private Vector2 ClampAnchoredPosition(Vector2 anchoredPosition)
    {
        Vector2 outerVector = _parentBounds.rect.size;
        Vector2 innerVector = _target.rect.size;

        // The bounds treat the midpoint of the anchors, scaled by the bounds size, as the
        // reference point the anchored position is measured from.
        Vector2 innerAnchorCenter = (_target.anchorMin + _target.anchorMax) * 0.5f;
        Vector2 pivot = _target.pivot;

        // The lower bound keeps the target's near edge at or past the bounds' lower-left. The
        // upper bound keeps its far edge at or before the upper-right. For example, bounds 800
        // wide, target 200 wide, pivot 0.5 and anchor centre 0.5 give a range of -300 to 300.
        Vector2 minBound = Vector2.Scale(pivot, innerVector) - Vector2.Scale(innerAnchorCenter, outerVector);
        Vector2 maxBound = outerVector - Vector2.Scale(Vector2.one - pivot, innerVector) - Vector2.Scale(innerAnchorCenter, outerVector);

        return new Vector2(
            Mathf.Clamp(anchoredPosition.x, minBound.x, maxBound.x),
            Mathf.Clamp(anchoredPosition.y, minBound.y, maxBound.y)
        );
    }
}
