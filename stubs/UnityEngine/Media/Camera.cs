// Stand-in for the Unity engine (UnityEngine): a camera that does the projection math (looking down +Z, view space with z negated, OpenGL-style clip space) and renders nothing; only the members the project calls.
namespace UnityEngine
{
    /// <summary>
    /// The conversions chain through one projection matrix, which is rebuilt on every read from
    /// fieldOfView, aspect and the clip planes: world points go through the transform's matrix with
    /// z flipped and then that projection, and viewport or screen points go back through its
    /// inverse, with screen sizes taken from targetTexture or Screen.
    /// </summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        Depth = 3,
        Nothing = 4,
    }

    public partial class Camera : Behaviour
    {
        private float? _aspect;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public RenderTexture targetTexture { get; set; }

        // Size in pixels of what the camera draws to: its target texture, else the screen.
        internal int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        internal int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public float aspect
        {
            get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => _aspect = value;
        }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var camera in FindAll<Camera>(false))
                {
                    if (camera.enabled && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float f = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                float near = nearClipPlane, far = farClipPlane;
                var m = new Matrix4x4();
                m.m00 = f / aspect;
                m.m11 = f;
                m.m22 = (far + near) / (near - far);
                m.m23 = 2f * far * near / (near - far);
                m.m32 = -1f;
                return m;
            }
        }

        public static float VerticalToHorizontalFieldOfView(float verticalFieldOfView, float aspectRatio) =>
            2f * Mathf.Atan(Mathf.Tan(verticalFieldOfView * Mathf.Deg2Rad * 0.5f) * aspectRatio) * Mathf.Rad2Deg;

        internal Matrix4x4 cameraToWorldMatrix => Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, -1f));

        internal Matrix4x4 worldToCameraMatrix => cameraToWorldMatrix.inverse;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var view = worldToCameraMatrix.MultiplyPoint3x4(position);
            var p = projectionMatrix;
            float x = p.m00 * view.x + p.m01 * view.y + p.m02 * view.z + p.m03;
            float y = p.m10 * view.x + p.m11 * view.y + p.m12 * view.z + p.m13;
            float w = p.m30 * view.x + p.m31 * view.y + p.m32 * view.z + p.m33;
            if (w == 0f)
            {
                w = float.Epsilon;
            }
            return new Vector3(x / w * 0.5f + 0.5f, y / w * 0.5f + 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        internal Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        // z of the viewport point is the distance in front of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            ViewportLine(position, out var near, out var far);
            float t = (position.z - -near.z) / (-far.z - -near.z);
            return cameraToWorldMatrix.MultiplyPoint3x4(near + (far - near) * t);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        // The ray starts on the near plane.
        public Ray ViewportPointToRay(Vector3 position)
        {
            ViewportLine(position, out var near, out var far);
            var toWorld = cameraToWorldMatrix;
            var origin = toWorld.MultiplyPoint3x4(near);
            return new Ray(origin, (toWorld.MultiplyPoint3x4(far) - origin).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        // The view-space points on the near and far planes that the viewport point covers.
        private void ViewportLine(Vector3 viewport, out Vector3 near, out Vector3 far)
        {
            var inverse = projectionMatrix.inverse;
            float x = viewport.x * 2f - 1f, y = viewport.y * 2f - 1f;
            near = inverse.MultiplyPoint(new Vector3(x, y, -1f));
            far = inverse.MultiplyPoint(new Vector3(x, y, 1f));
        }
    }
}
