using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.Mocap
{
    /// <summary>
    /// Keeps the camera's RenderTexture sized to the RawImage's on-screen size times
    /// ResamplingFactor, and recreates it whenever that size changes.
    /// </summary>
    public sealed class ViewportResolutionResizer : MonoBehaviour
    {
        /// <summary>
        /// Resampling factor (pixel/units) for the RenderTexture. Default is 1.
        /// </summary>
        public float ResamplingFactor = 1f;

        /// <summary>The target camera looking into the viewports RenderTexture.</summary>
        public Camera Camera;

        /// <summary>The viewport whose resolution should be adapted.</summary>
        public RawImage Viewport;

        public float Delay;

        /// <summary>Our current resolution.</summary>
        Vector2 _currentResolution;

        /// <summary>The RenderTexture the target camera is rendering into.</summary>
        RenderTexture _renderTexture;

        /// <summary>
        /// Gets the target resolution from the viewport's current size in pixels.
        /// </summary>
        /// <returns>The resolution to use for our framebuffer surface.</returns>
        Vector2 GetResolution()
        {
            Vector2 size = Viewport.rectTransform.rect.size * ResamplingFactor;

            // Rounding before Update compares sizes stops sub-pixel layout jitter from
            // reallocating the texture every frame.
            size = size.Round(0);

            // The aspect ratio is taken before uvRect scaling and clamping, so the final size
            // keeps the viewport's shape.
            float ar = size.x / size.y;

            // Only the uvRect part of the texture is shown, so the texture is enlarged to keep
            // that part at screen resolution. For example, 800 px with a uvRect width of 0.5 gives
            // 1600.
            size.x /= Viewport.uvRect.width;
            size.y /= Viewport.uvRect.height;

            size = Vector2.Max(Vector2.one * 4f, size);
            size = Vector2.Min(Vector2.one * 4096f, size);

            // The shorter side is re-derived from the longer one. For example, 5000x2500 clamps to
            // 4096x2500 and then becomes 4096x2048.
            size = ar >= 1f ? new Vector2(size.x, size.x / ar) : new Vector2(size.y * ar, size.y);

            return size;
        }

        /// <summary>
        /// Releases the old and creates a new RenderTexture for the target camera.
        /// </summary>
        void ResizeRenderTarget()
        {
            if (_renderTexture)
            {
                // Temporary textures come from Unity's pool and must be handed back with
                // ReleaseTemporary, not destroyed.
                RenderTexture.ReleaseTemporary(_renderTexture);
            }

            _currentResolution = GetResolution();

            _renderTexture = RenderTexture.GetTemporary((int)_currentResolution.x, (int)_currentResolution.y, 24);

            Camera.targetTexture = _renderTexture;
            Viewport.texture = _renderTexture;
        }

        /// <summary>
        /// Editor defaults: the FreeCameraView's camera if one exists, otherwise the main camera.
        /// </summary>
        private void Reset()
        {
            var view = FindObjectOfType<FreeCameraView>();
            Camera = view
                ? view.GetComponent<Camera>()
                : Camera.main;

            Viewport = GetComponent<RawImage>();
        }

        private void Start()
        {
            ResizeRenderTarget();
        }

        private void Update()
        {
            Vector2 size = GetResolution();

            if (size != _currentResolution)
            {
                ResizeRenderTarget();
            }
        }
    }
}
