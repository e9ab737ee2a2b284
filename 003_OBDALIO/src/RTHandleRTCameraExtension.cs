/*
 * Turns a screen point over a UI rect that shows a camera's output into a ray from that camera. It
 * falls back to the main camera when either reference is unset or the point can't be mapped.
 */
using UnityEngine;
using Battlehub.RTEditor;
using Battlehub.RTCommon;
using Battlehub.RTHandles;

public class RTHandleRTCameraExtension : SceneComponentExtension
{
    [SerializeField]
    private RectTransform _rtDisplayRect;
    [SerializeField]
    private Camera _rtCamera;

    protected override void OnSceneActivated(IRuntimeSceneComponent sceneComponent)
    {
        base.OnSceneActivated(sceneComponent);
    }

    private Ray ScreenToWorldRay(Vector2 screenPoint)
    {
        if (_rtDisplayRect == null || _rtCamera == null)
        {
            return UnityEngine.Camera.main.ScreenPointToRayEx(screenPoint);
        }

        // A null camera treats the rect as lying on a screen-space overlay canvas.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _rtDisplayRect, 
            screenPoint, 
            null,
            out Vector2 localPoint))
        {
            Vector2 rectSize = _rtDisplayRect.rect.size;
            
            // Local coordinates are relative to the rect's pivot, so adding 0.5 gives 0 to 1
            // viewport values for a centred pivot. For example, a 200 by 100 rect with local point
            // (50,-25) gives (0.75, 0.25).
            float normalizedX = (localPoint.x / rectSize.x) + 0.5f;
            float normalizedY = (localPoint.y / rectSize.y) + 0.5f;
            
            return _rtCamera.ViewportPointToRay(new Vector3(normalizedX, normalizedY, 0));
        }
        
        return Camera.main.ScreenPointToRayEx(screenPoint);
    }
}
