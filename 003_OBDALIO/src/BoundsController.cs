/*
 * Lets the user resize a box by dragging its faces with the mouse. While idle, each frame casts a
 * ray from the viewport camera at the BoxCollider to find the face under the cursor and highlight
 * its indicator. A click on a face records the start point, scale and position and fixes a drag
 * plane through that point. While dragging, the cursor ray meets that plane and the offset from
 * the start point resizes the box from the recorded values, so each frame recomputes the box from
 * the start rather than adding to the last frame. Releasing the button registers an undo step.
 */
using System;
using OBDALIO.Unity.SDK;
using OBDALIO.MocapStudio;
using OBDALIO.MocapUI;
using OBDALIO.PropertyGrid;
using Battlehub.RTCommon;
using System.Linq;
using UnityEngine;

public class BoundsController : MonoBehaviour
{
    /// <summary>
    /// None means no face is under the cursor, which also covers hits on edges or corners.
    /// </summary>
    private enum Sides
    {
        Left,
        Right,
        Top,
        Bottom,
        Front,
        Back,
        None
    }

    private Sides _hoverSide = Sides.None;
    private Vector3 _initialHitPoint;
    private Vector3 _initialColliderSize;
    private Vector3 _initialColliderCenter;
    private bool _isDragging = false;
    private bool _isShiftDragging = false;
    private Plane _plane;
    public PropertyGrid PropertyGrid;

    public Color DefaultColor = Color.clear;
    public Color HoverColor = Color.yellow;
    public Color DragColor = Color.red;
    public float SnapInterval = 0.1f;
    [Tooltip("The Box Collider attached to the cube.")]
    public BoxCollider BoxCollider;
    [Tooltip("Reference to the camera that controls the view.")]
    public Camera ViewportCamera;
    public GameObject LeftIndicator;
    public GameObject RightIndicator;
    public GameObject TopIndicator;
    public GameObject BottomIndicator;
    public GameObject FrontIndicator;
    public GameObject BackIndicator;
    public Vector3 MinSize = .2f * Vector3.one;
    public bool ApplyDirect;

    private void Start()
    {
        if (BoxCollider == null)
        {
            BoxCollider = GetComponent<BoxCollider>();
        }

        if (ViewportCamera == null)
        {
            ViewportCamera = Camera.main;
        }
    }

    private void Update()
    {
        // hovering.
        if (!_isDragging)
        {
            HandleHover();
            if (Input.GetMouseButtonDown(0))
            {
                TryStartDrag();
            }
        }
        // manipulating.
        else
        {
            // end dragging.
            if (Input.GetMouseButtonUp(0))
            {
                OnEndEdit();
            }
            // hovering after done dragging.
            else
            {
                // Shift is re-read every frame, so the user can switch between one-sided and
                // symmetric resizing mid-drag.
                _isShiftDragging = InputEx.GetShiftKeys();
                HandleDrag();
            }
        }
    }
    
    Ray GetViewportRay()
    {
        return ViewportCamera.ScreenPointToRayEx(Input.mousePosition);
    }

    private void HandleHover()
    {
        Ray ray = GetViewportRay();
        // Indicators and _hoverSide are cleared every frame, so the highlight vanishes once the
        // cursor leaves the box.
        ResetIndicators();
        // If left alt is pressed, skip hovering.
        if (!InputEx.GetAltKeys())
        {
            if (BoxCollider.Raycast(ray, out RaycastHit hit, 1000))
            {
                Sides side = GetSideFromHit(hit);
                HighlightSide(side, HoverColor);
                _hoverSide = side;
            }
        }
    }

    private void OnBeginEdit(Vector3 hitPoint)
    {
        // Top and Bottom drags use a vertical plane with its normal along x, so moving the mouse
        // up or down changes y. The other faces use a horizontal plane, which yields x and z
        // offsets.
        if (_hoverSide == Sides.Top || _hoverSide == Sides.Bottom)
        {
            _plane = new Plane(Vector3.left, hitPoint);
        }
        else
        {
            _plane = new Plane(Vector3.up, hitPoint);
        }
        _initialHitPoint = hitPoint;
        // Size and center come from the transform's local scale and world position, not from the
        // collider's own size and center.
        _initialColliderSize = BoxCollider.transform.localScale;
        _initialColliderCenter = BoxCollider.transform.position;
        _isShiftDragging = InputEx.GetShiftKeys();
        _isDragging = true;
        HighlightSide(_hoverSide, DragColor);
    }

    private void OnEndEdit()
    {
        _isDragging = false;
        ResetIndicators();
        // Local copies fix this edit's start and end values inside the undo and redo actions.
        var undoCenter = _initialColliderCenter;
        var undoSize = _initialColliderSize;
        var redoCenter = BoxCollider.transform.position;
        var redoSize = BoxCollider.transform.localScale;
        UndoManager.Execute("Edit Bounds",
        () =>
        {
            Apply(redoCenter, redoSize);
        },
        () =>
        {
            Apply(undoCenter, undoSize);
        });
    }

    private bool TryStartDrag()
    {
        Ray ray = GetViewportRay();
        if (_hoverSide != Sides.None)
        {
            // A second raycast is needed because hovering stored only the side, not the exact hit
            // point.
            if (BoxCollider.Raycast(ray, out RaycastHit hit, 1000))
            {
                OnBeginEdit(hit.point);
            }
        }

        return _isDragging;
    }

    private void HandleDrag()
    {
        Ray ray = GetViewportRay();
        // If the ray misses the plane, for example when parallel to it, the box is left unchanged
        // this frame.
        if (_plane.Raycast(ray, out float distance))
        {
            Vector3 hitPoint = ray.GetPoint(distance);
            Vector3 delta = (hitPoint - _initialHitPoint);
            AdjustColliderSize(_hoverSide, delta);
        }
    }

    private float Snap(float value, float interval)
    {
        // Rounds to the nearest multiple of interval, e.g. 0.37 with 0.1 gives RoundToInt(3.7) =
        // 4, so 0.4.
        return interval * Mathf.RoundToInt(value / interval);
    }

    private Vector3 Snap(Vector3 value, float interval)
    {
        return new Vector3(Snap(value.x, interval), Snap(value.y, interval), Snap(value.z, interval));
    }

    private void AdjustColliderSize(Sides side, Vector3 delta)
    {
        Vector3 size = _initialColliderSize;
        Vector3 center = _initialColliderCenter;
        switch (side)
        {
            case Sides.Left:
                // The Left face sits at -x, so a negative delta grows the box. For example, size 1
                // and delta.x -0.2 give size 1.2 and a center shift of -0.1, which keeps the right
                // face still. With Shift, the size becomes 1.4 and the center stays put, so both
                // faces move.
                size.x -= _isShiftDragging ? delta.x * 2 : delta.x;
                center.x += _isShiftDragging ? 0 : delta.x / 2;
                break;
            case Sides.Right:
                // The Right face grows with a positive delta. Bottom and Back below follow the
                // same sign pattern as Left, and Top and Front follow Right.
                size.x -= _isShiftDragging ? -delta.x * 2 : -delta.x;
                center.x += _isShiftDragging ? 0 : delta.x / 2;
                break;
            case Sides.Top:
                size.y += _isShiftDragging ? delta.y * 2 : delta.y;
                center.y += _isShiftDragging ? 0 : delta.y / 2;
                break;
            case Sides.Bottom:
                size.y += _isShiftDragging ? -delta.y * 2 : -delta.y;
                center.y += _isShiftDragging ? 0 : delta.y / 2;
                break;
            case Sides.Front:
                size.z += _isShiftDragging ? delta.z * 2 : delta.z;
                center.z += _isShiftDragging ? 0 : delta.z / 2;
                break;
            case Sides.Back:
                size.z += _isShiftDragging ? -delta.z * 2 : -delta.z;
                center.z += _isShiftDragging ? 0 : delta.z / 2;
                break;
        }

        if (InputEx.GetControlKeys())
        {
            size = Snap(size, SnapInterval);
            // The center is snapped to half the interval because moving one face by a full step
            // moves the center by half a step.
            center = Snap(center, SnapInterval / 2);
        }

        // An undersized result is ignored, so the box stays at its last valid size. For example,
        // with MinSize 0.2, a size of 0.15 on any axis is rejected.
        if (size.x >= MinSize.x && size.y >= MinSize.y && size.z >= MinSize.z)
        {
            Apply(center, size);
        }
    }

    private void Apply(Vector3 center, Vector3 size)
    {
        // ApplyDirect writes to the transform itself. Otherwise the values become the skeleton
        // consumer's ActiveBounds, and the property grid is told to refresh that property.
        if (ApplyDirect)
        {
            BoxCollider.transform.position = center;
            BoxCollider.transform.localScale = size;
        }
        else
        {
            var skeletonConsumer = SkeletonConsumer.Instance;
            skeletonConsumer.ActiveBounds = new Bounds() { center = center, size = size };
            PropertyGrid.ModelToView(skeletonConsumer, nameof(skeletonConsumer.ActiveBounds));
        }
    }

    private void ResetIndicators()
    {
        // Clearing _hoverSide here means TryStartDrag can only begin on a face found by this
        // frame's hover.
        _hoverSide = Sides.None;
        foreach (Sides side in Enum.GetValues(typeof(Sides)))
        {
            if (side != Sides.None)
                HighlightSide(side, DefaultColor);
        }
    }

    private GameObject GetIndicator(Sides side)
    {
        switch (side)
        {
            case Sides.Left:
                return LeftIndicator;
            case Sides.Right:
                return RightIndicator;
            case Sides.Top:
                return TopIndicator;
            case Sides.Bottom:
                return BottomIndicator;
            case Sides.Front:
                return FrontIndicator;
            case Sides.Back:
                return BackIndicator;
            default:
                return null;
        }
    }

    private void HighlightSide(Sides side, Color color)
    {
        GameObject indicator = GetIndicator(side);
        if (indicator == null)
        {
            return;
        }
        // DefaultColor means hidden, so the indicator is deactivated rather than tinted.
        if (color == DefaultColor)
        {
            indicator.gameObject.SetActive(false);
            return;
        }
        indicator.gameObject.SetActive(true);
        foreach (var mat in indicator.GetComponentsInChildren<Renderer>().SelectMany(r => r.materials))
        {
            mat.color = color;
        }
    }

    private Sides GetSideFromHit(RaycastHit hit)
    {
        // Unity compares Vector3 values approximately. Only axis-aligned world normals match a
        // side, so a hit on a rotated box returns None.
        if (hit.normal == Vector3.left) return Sides.Left;
        if (hit.normal == Vector3.right) return Sides.Right;
        if (hit.normal == Vector3.up) return Sides.Top;
        if (hit.normal == Vector3.down) return Sides.Bottom;
        if (hit.normal == Vector3.forward) return Sides.Front;
        if (hit.normal == Vector3.back) return Sides.Back;

        // Default case (center, edge, or vertex).
        return Sides.None;
    }
}
