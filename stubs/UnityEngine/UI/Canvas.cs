// Stand-in for the Unity engine (UnityEngine): canvas state, sprites, text enums and screen-to-rectangle math, nothing is drawn; only the members the project calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    // A root canvas in a screen-space mode places and sizes its RectTransform to cover the screen:
    // in pixels for the overlay (or without a camera), on the plane 100 units in front of the
    // camera otherwise. In world space it keeps the transform it has.
    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
        private static readonly List<Canvas> _enabled = new List<Canvas>();
        /// <summary>
        /// Fixed here, where Unity exposes it as the canvas's planeDistance setting.
        /// </summary>
        private const float PlaneDistance = 100f;
        private RenderMode _renderMode = RenderMode.ScreenSpaceOverlay;

        public RenderMode renderMode
        {
            get => _renderMode;
            set { _renderMode = value; UpdateRootRect(); }
        }

        public Camera worldCamera { get; set; }

        /// <summary>
        /// Only stored: UpdateRootRect ignores it and keeps the full pixel size and unit scale,
        /// where Unity divides the root size by it and scales the transform by it.
        /// </summary>
        public float scaleFactor { get; set; } = 1f;

        /// <summary>
        /// Unity also rebuilds pending layout and graphics here; this stub only recomputes each
        /// enabled root canvas's rectangle.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
            foreach (var canvas in _enabled.ToArray())
            {
                if (canvas != null)
                {
                    canvas.UpdateRootRect();
                }
            }
        }

        private void OnEnable()
        {
            _enabled.Add(this);
            UpdateRootRect();
        }

        private void OnDisable() => _enabled.Remove(this);

        private void LateUpdate() => UpdateRootRect();

        private void UpdateRootRect()
        {
            var rt = transform as RectTransform;
            if (rt == null || _renderMode == RenderMode.WorldSpace || !isActiveAndEnabled
                || (rt.parent != null && rt.parent.GetComponentInParent<Canvas>() != null))
            {
                return;
            }
            var cam = _renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
            float width = cam != null ? cam.pixelWidth : Screen.width;
            float height = cam != null ? cam.pixelHeight : Screen.height;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(width, height);
            if (cam == null)
            {
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(width * 0.5f, height * 0.5f, 0f);
                rt.localScale = Vector3.one;
            }
            else
            {
                var eye = cam.transform;
                float scale = 2f * PlaneDistance * Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad * 0.5f) / height;
                rt.rotation = eye.rotation;
                rt.position = eye.position + eye.forward * PlaneDistance;
                rt.localScale = new Vector3(scale, scale, scale);
            }
        }
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public partial class Sprite : Object { }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public static partial class RectTransformUtility
    {
        // The point where the screen ray meets the rectangle's plane. Without a camera (an
        // overlay canvas) the ray runs straight along +z through the screen point.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin, direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                direction = Vector3.forward;
            }
            else
            {
                var ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                direction = ray.direction;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float denominator = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denominator) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - origin, normal) / denominator;
            if (cam != null && distance < 0f)
            {
                return false;
            }
            worldPoint = origin + direction * distance;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var worldPoint))
            {
                localPoint = rect.InverseTransformPoint(worldPoint);
                return true;
            }
            return false;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var localPoint) && rect.rect.Contains(localPoint);
    }
}
