/*
 * Adds zoom and pan to a RawImage by animating its uvRect, the normalized texture region it shows.
 * Update picks the mode from hover state and control keys, and each mode change sets the cursor.
 * Clicks and scrolling zoom about the pointer through Zoom, a middle drag pans in Hand mode, and
 * any other drag draws ZoomInRegionBounds and zooms to it on release. _currentUVRegion holds the
 * clamped target region, so later zooms build on the target even while an animation is still
 * running. A middle click, Escape while idle and disabling all reset to the full texture.
 */
using System.Collections;
using OBDALIO.MocapUI;
using OBDALIO.Unity.SDK;
using OBDALIO.MocapStudio;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TooltipAttribute = UnityEngine.TooltipAttribute;

public class ZoomTest : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IDragHandler, IBeginDragHandler, IScrollHandler, IEndDragHandler
{
    public enum Modes
    {
        None,
        ZoomIn,
        ZoomOut,
        Hand,
        ZoomInRegion
    }

    [Tooltip( "Gets or sets the zoom animation duration in seconds" )]
    public float ZoomAnimationDuration = 0.3f;
    public bool Interactable = true;

    public Modes Mode
    {
        get => _mode;
        set
        {
            // Because the setter returns on an unchanged value, Update can assign Mode every frame
            // without setting the cursor again each frame.
            if ( _mode == value )
            {
                return;
            }

            _mode = value;
            UpdateCursor();
        }
    }

    private void UpdateCursor()
    {
        switch ( _mode )
        {
            case Modes.ZoomIn:
            case Modes.ZoomInRegion:
                ZoomIn.SetCursor( "UpdateCursor" );
                break;
            case Modes.ZoomOut:
                ZoomOut.SetCursor( "UpdateCursor" );
                break;
            case Modes.Hand:
                Hand.SetCursor( "UpdateCursor" );
                break;
            case Modes.None:
            default:
                Default.SetCursor( "UpdateCursor" );
                break;
        }
    }

    private bool _isHover;
    private bool _isDragging;
    private Vector2 _dragStartPosition;
    private Modes _mode = Modes.None;

    public RawImage RawImage;
    public RectTransform ZoomInRegionBounds;
    private Rect _currentUVRegion;

    /// <summary>
    /// Caps the size at 1 per axis, then moves the center so the rect lies inside 0..1 without
    /// resizing it; x 0.8 with width 0.5 has center 1.05, capped to 0.75, giving x 0.5.
    /// </summary>
    private Rect Clamp01( Rect rect )
    {
        var res = rect;
        res.size = Vector2.Min( res.size, Vector2.one );
        res.center = Vector2.Min( res.center, Vector2.one - res.size / 2.0f );
        res.center = Vector2.Max( res.center, res.size / 2.0f );
        return res;
    }

    private IEnumerator AnimateUVRegionTo( Rect targetRegion )
    {
        if ( !RawImage )
        {
            yield break;
        }

        _currentUVRegion = Clamp01( targetRegion );

        var startOffset = RawImage.uvRect.position;
        var dstOffset = targetRegion.position;

        var startScale = RawImage.uvRect.size;
        var dstScale = targetRegion.size;

        // Offset and size are interpolated separately, with one step per frame.
        var timer = new AnimationTimer( ZoomAnimationDuration );
        while ( timer.IsRunning )
        {
            var t = timer.SmoothFactor;

            var currentOffset = Vector2.Lerp( startOffset, dstOffset, t );
            var currentScale = Vector2.Lerp( startScale, dstScale, t );
            var targetRect = new Rect( currentOffset, currentScale );

            RawImage.uvRect = targetRect;

            yield return null;
        }

        // Sets the exact target after the loop, so the end state does not depend on the last
        // interpolation factor reached.
        RawImage.uvRect = _currentUVRegion;
    }

    private void StartAnimateUVRegionTo( Rect targetRegion )
    {
        // The target is stored before the checks, so it holds the request even when no animation
        // starts; StopAllCoroutines halts any running zoom so two animations never write uvRect at
        // once.
        _currentUVRegion = Clamp01( targetRegion );
        StopAllCoroutines();

        // StartCoroutine needs an active object, and the this and gameObject tests use Unity's
        // destroyed-object check.
        if ( RawImage
             && RawImage.enabled
             && this
             && gameObject
             && gameObject.activeInHierarchy )
        {
            StartCoroutine( AnimateUVRegionTo( _currentUVRegion ) );
        }
        else
        {
            this.LogWarning( $"Attempted to start animation on '{name}' but the object is destroyed or the RawImage component is disabled." );
        }
    }

    public void ResetZoom()
    {
        StartAnimateUVRegionTo( new Rect( 0, 0, 1, 1 ) );
        // ZoomInRegionBounds is dereferenced here, and this also runs from OnDisable, so it must
        // be assigned.
        ZoomInRegionBounds.gameObject.SetActive( false );
    }

    /// <summary>
    /// A factor above 1 shrinks the UV region, which zooms in about the pointer; with the full
    /// region and the pointer at the image center, zoom 2 gives min 0.25 and max 0.75.
    /// </summary>
    public void Zoom( float zoom )
    {
        var rect = this.RawImage.rectTransform.rect;

        var mousePositionRelativeToTopLeft = this.RawImage.rectTransform.GetMousePositionRelativeToTopLeft();
        // Flips y because the pointer is measured from the top while UV y grows upward.
        var mousePosition = new Vector2( mousePositionRelativeToTopLeft.x, rect.height - mousePositionRelativeToTopLeft.y );

        var zoomRegion = _currentUVRegion;
        var min = zoomRegion.min;
        var max = zoomRegion.max;
        // Maps the pointer from image units into the current UV region.
        var zoomCenter = min + new Vector2( mousePosition.x / rect.size.x * zoomRegion.width, mousePosition.y / rect.size.y * zoomRegion.height );

        // Distances from zoomCenter are divided by zoom, so the texel under the pointer stays
        // under it until Clamp01 moves the rect.
        var newMin = ( min - zoomCenter ) / zoom + zoomCenter;
        var newMax = ( max - zoomCenter ) / zoom + zoomCenter;

        var region = new Rect( newMin, newMax - newMin );

        StartAnimateUVRegionTo( region );
    }

    private void OnApplication_FocusChanged( bool isFocused )
    {
        if ( isFocused )
        {
            UpdateCursor();
        }
        else
        {
            // Restores the default cursor while the application is unfocused.
            Cursor.SetCursor( null, Vector2.zero, CursorMode.ForceSoftware );
        }
    }


    private void OnEnable()
    {
        // Falls back to a RawImage on the same object.
        RawImage = RawImage ? RawImage : GetComponent<RawImage>();

        if ( !RawImage )
        {
            this.LogWarning( "RawImage not set." );
            return;
        }

        // Every enable starts from the full texture.
        RawImage.uvRect = _currentUVRegion = new Rect( 0, 0, 1, 1 );

        // Seeds hover state when the pointer is already over the image at enable; the handler does
        // not read the null event.
        if ( RawImage.rectTransform.IsMouseOver() )
        {
            OnPointerEnter( null );
        }

        UpdateCursor();

        // This subscription is paired with the removal in OnDisable, so repeated enables do not
        // stack handlers.
        Application.focusChanged += OnApplication_FocusChanged;
    }

    private void OnDisable()
    {
        // Setting None first returns the cursor to Default before the reset.
        Mode = Modes.None;
        ResetZoom();

        Application.focusChanged -= OnApplication_FocusChanged;
    }

    private void Update()
    {
        // During a drag, the mode chosen in OnBeginDrag is kept rather than overwritten by the
        // hover logic.
        if ( _isDragging )
        {
            return;
        }
        
        if ( !Interactable )
        {
            Mode = Modes.None;
            return;
        }

        if ( _isHover )
        {
            if ( InputEx.GetControlKeys() )
            {
                Mode = Modes.ZoomOut;
            }
            else
            {
                Mode = Modes.ZoomIn;
            }
        }
        else
        {
            Mode = Modes.None;
        }

        if ( InputEx.GetEscape() )
        {
            ResetZoom();
        }
    }
    
    public void OnPointerExit( PointerEventData eventData )
    {
        _isHover = false;
    }


    public void OnPointerEnter( PointerEventData eventData )
    {
        _isHover = true;
    }

    public void OnPointerClick( PointerEventData eventData )
    {
        if ( !RawImage || !enabled || _isDragging || !Interactable )
        {
            return;
        }

        switch ( eventData.button )
        {
            case PointerEventData.InputButton.Left:
            case PointerEventData.InputButton.Right:
                if ( Mode != Modes.ZoomIn
                     && Mode != Modes.ZoomOut )
                {
                    return;
                }

                // Only a left click in ZoomIn zooms in by 2; a right click in ZoomIn and any click
                // in ZoomOut zoom out by half.
                var zoom = ( Mode == Modes.ZoomIn && eventData.button == PointerEventData.InputButton.Left )
                           ? 2.0f
                           : 0.5f;
                Zoom( zoom );
                break;
            case PointerEventData.InputButton.Middle:
                ResetZoom();
                break;
        }
    }

    public void OnBeginDrag( PointerEventData eventData )
    {
        if ( !Interactable )
        {
            return;
        }
        _isDragging = true;
        // The start point stays in top-left-based units so the selection rectangle can be built
        // from it.
        _dragStartPosition = this.RawImage.rectTransform.GetMousePositionRelativeToTopLeft();

        // A middle drag pans; any other button draws a zoom region.
        if ( eventData.button == PointerEventData.InputButton.Middle )
        {
            Mode = Modes.Hand;
        }
        else
        {
            Mode = Modes.ZoomInRegion;
            ZoomInRegionBounds.gameObject.SetActive( true );
        }
    }

    public void OnDrag( PointerEventData eventData )
    {
        var rect = this.RawImage.rectTransform.rect;

        switch ( Mode )
        {
            case Modes.Hand:
                // Converts the pointer delta to a fraction of the image, then scales it by the
                // visible UV size; with a width of 200, a 20 unit drag and a uv width of 0.5, x
                // drops by 0.05.
                var handMove = new Vector2( eventData.delta.x / rect.width, eventData.delta.y / rect.height );
                handMove = Vector2.Scale( handMove, RawImage.uvRect.size );

                var uvRect = RawImage.uvRect;
                // Panning applies at once, without animation, and the texture follows the pointer
                // while Clamp01 keeps it inside.
                _currentUVRegion = Clamp01( new Rect( uvRect.x - handMove.x, uvRect.y - handMove.y, uvRect.width, uvRect.height ) );
                RawImage.uvRect = _currentUVRegion;
                break;

            case Modes.ZoomInRegion:
                var mousePositionRelativeToTopLeft = this.RawImage.rectTransform.GetMousePositionRelativeToTopLeft();
                var posA = new Vector2( _dragStartPosition.x / rect.width, _dragStartPosition.y / rect.height );
                var posB = new Vector2( mousePositionRelativeToTopLeft.x / rect.width, mousePositionRelativeToTopLeft.y / rect.height );

                // #UVImage_inversed_up_down
                posA.y = 1 - posA.y;
                posB.y = 1 - posB.y;

                // Min and Max make a drag in any direction give valid anchors, normalized to the
                // image.
                ZoomInRegionBounds.anchorMin = Vector2.Min( posA, posB );
                ZoomInRegionBounds.anchorMax = Vector2.Max( posA, posB );

                break;
        }
    }

    public void OnEndDrag( PointerEventData eventData )
    {
        _isDragging = false;
        if ( Mode == Modes.ZoomInRegion )
        {
            ZoomInRegionBounds.gameObject.SetActive( false );

            var anchorMin = ZoomInRegionBounds.anchorMin;
            var anchorMax = ZoomInRegionBounds.anchorMax;

            var normalizedZoomRegionMin = Vector2.Min( anchorMin, anchorMax );
            var normalizedZoomRegionMax = Vector2.Max( anchorMin, anchorMax );

            // Maps the selection from image-normalized space into the current UV region.
            var min = Vector2.Scale( normalizedZoomRegionMin, RawImage.uvRect.size ) + RawImage.uvRect.position;
            var size = Vector2.Scale( normalizedZoomRegionMax - normalizedZoomRegionMin, RawImage.uvRect.size );

            var center = min + size / 2;
            // The region is widened on one side to keep uvRect's aspect around the same center;
            // with uv size 1 by 1 and a selection of 0.4 by 0.2, the height becomes 0.4.
            var aspectRatio = RawImage.uvRect.size.x / RawImage.uvRect.size.y;
            var zoomInRegionAspectRatio = size.x / size.y;
            if ( aspectRatio > zoomInRegionAspectRatio )
            {
                size.x = size.y * aspectRatio;
            }
            else
            {
                size.y = size.x / aspectRatio;
            }

            min = center - size / 2;

            var region = new Rect( min, size );
            
            StartAnimateUVRegionTo( region );
            // Hand lasts only until the next Update, which picks the mode from hover state again
            // now that _isDragging is false.
            Mode = Modes.Hand;
        }
    }


    public void OnScroll( PointerEventData eventData )
    {
        // A zero vertical delta is ignored, since a factor of 1 would still restart the animation.
        if ( eventData.scrollDelta.y == 0 )
        {
            return;
        }

        // Each notch doubles or halves: a delta of +1 zooms by 2, -1 by 0.5, -2 by 0.25.
        Zoom( Mathf.Pow( 2.0f, eventData.scrollDelta.y ) );
    }

    /// <summary>
    /// UpdateCursor picks one of these per mode, with ZoomInRegion sharing ZoomIn.
    /// </summary>
    [Header( "Cursors" )]
    public CursorConfig Default;
    public CursorConfig ZoomIn;
    public CursorConfig ZoomOut;
    public CursorConfig Hand;
}
