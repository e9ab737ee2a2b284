/*
 * Orbit-style camera that moves around a hidden pivot object. Alt plus the mouse buttons and the
 * scroll wheel drive it, and coroutine animations handle focusing, framing, spinning, levelling
 * the roll and changing the field of view. Most moves briefly parent the camera to the pivot,
 * change the pivot's pose, then give the camera back its original parent, so the camera travels
 * rigidly with the pivot while staying in its own hierarchy. Moves and the spin share the _anim
 * slot and roll levelling uses _upAnim; starting one stops the previous one in that slot, and
 * Alt-mouse input stops _anim. Mode reports the current activity, and the cursor texture follows
 * it.
 */
using OBDALIO;
using System.Collections;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using TMPro;
using UnityEngine;


public class FreeCameraView : MonoBehaviour
{
    public enum CameraModes
    {
        Idle,
        Animated,
        Track,
        Dolly,
        Tumble
    }

    public bool IsInteractive { get; set; } = true;

    public float MinTargetDistance = 0.2f;

    public float wheelZoomSpeed = 1f;

    public float zoomSpeed = 1.2f;

    public float moveSpeed = 1.9f;

    public float rotateSpeed = 4f;

    [Tooltip("Camera animation duration in seconds")]
    public float AnimationDuration = 2f;


    [Tooltip("Camera animation rotate 360 duration in seconds")]
    public float Animation360Duration = 10;

    public bool ZoomEnabled = true;

    public bool TrackEnabled = true;

    public bool DollyEnabled = true;

    public bool TumbleEnabled = true;

    /// <summary>
    /// True while Alt and a mouse button are held on an interactive camera; LateUpdate recomputes
    /// it every frame.
    /// </summary>
    private bool _isManipulating = false;

    /// <summary>
    /// Pivot for orbits, pans and dollies. Start creates it at the world origin, so every method
    /// here expects Start to have run.
    /// </summary>
    private GameObject _lookatTarget = null;

    /// <summary>
    /// Running roll-levelling coroutine, kept so it can be stopped before another rotation of the
    /// pivot starts.
    /// </summary>
    private IEnumerator _upAnim;

    /// <summary>
    /// Running field-of-view coroutine, independent of the other two animation slots.
    /// </summary>
    private IEnumerator _fovAnim;

    /// <summary>
    /// Running move or spin coroutine; each starter stops the previous one first.
    /// </summary>
    private IEnumerator _anim;

    /// <summary>
    /// Last cursor texture applied; the focus handler reapplies it when the window regains focus.
    /// </summary>
    private Texture2D _currentCursor;

    private Transform _initParent;

    private Vector3 _initPosition;

    private Quaternion _initRotation;

    /// <summary>
    /// Pivot pose captured in Start; GoHome animates back to it.
    /// </summary>
    private Vector3 _targetInitPosition;

    private Quaternion _targetInitRotation;

    [Header("Cursors")]
    public Texture2D DefaultCursor;
    public Texture2D TrackCursor;
    public Texture2D DollyCursor;
    public Texture2D TumbleCursor;

    public Transform debugTarget;


    /// <summary>
    /// Ends every parent-then-move sequence so the camera is not left as a child of the pivot.
    /// </summary>
    private void RestoreParent()
    {
        transform.SetParent(_initParent);
    }

    public Camera Camera { get; private set; }
    
    public CameraModes Mode { get; private set; }

    /// <summary>
    /// Transform passed to the last AnimateTo call; GoHome clears it and FocusOn leaves it
    /// unchanged.
    /// </summary>
    public Transform AnimateToTarget { get; private set; }

    void Start()
    {
        // The parent must be stored before any reparenting so RestoreParent can return the camera
        // to it.
        _initParent = transform.parent;

        _lookatTarget = new GameObject("LookAtTarget");
        _lookatTarget.transform.position = Vector3.zero;

        _initPosition = transform.position;
        _initRotation = transform.rotation;
        // Turns the pivot's forward axis toward the camera, so the camera starts on the pivot's
        // local +Z side.
        _lookatTarget.transform.LookAt(transform.position, transform.up);

        _targetInitPosition = _lookatTarget.transform.position;
        _targetInitRotation = _lookatTarget.transform.rotation;

        Camera = GetComponent<Camera>();
        // Losing focus passes null to switch to the default cursor; regaining focus reapplies the
        // mode cursor.
        Application.focusChanged += isFocused =>
        {
            Cursor.SetCursor(isFocused ? _currentCursor : null, Vector2.zero, CursorMode.ForceSoftware);
        };
    }


    /// <summary>
    /// Spins the pivot about world up at 360 / Animation360Duration degrees per second, scaled by
    /// frame time, so 10 seconds gives 36 degrees per second. It never ends by itself, so Mode
    /// stays Animated until another _anim coroutine ends or input sets a different mode.
    /// </summary>
    private IEnumerator Animate360Coroutine()
    {
        Mode = CameraModes.Animated;
        while (true)
        {
            transform.SetParent(_lookatTarget.transform);
            _lookatTarget.transform.rotation = Quaternion.AngleAxis((360) / Animation360Duration * Time.deltaTime, Vector3.up) * _lookatTarget.transform.rotation;
            RestoreParent();
            yield return null;
        }
    }

    /// <summary>
    /// Restarts the endless spin and stops whatever move animation held _anim.
    /// </summary>
    public void StartAnimate360()
    {
        if (_anim != null)
        {
            StopCoroutine(_anim);
        }
        StartCoroutine(_anim = Animate360Coroutine());
    }

    /// <summary>
    /// Moves the pivot to a position and rotation and sets the camera's distance from it, keeping
    /// the camera's direction in pivot space. It stops roll levelling first because both rotate the
    /// pivot.
    /// </summary>
    private IEnumerator AnimateToCoroutine(Vector3 targetLookAtPosition, Quaternion targetLookAtRotation, float distance)
    {
        if (_upAnim != null)
        {
            StopCoroutine(_upAnim);
        }
        Mode = CameraModes.Animated;
        var timer = new AnimationTimer(AnimationDuration);
        var lookAtTransform = _lookatTarget.transform;

        transform.SetParent(lookAtTransform);
        var sourcePosition = lookAtTransform.position;
        var sourceRotation = lookAtTransform.rotation;

        // The camera's offset in pivot space keeps its direction and gets a new length: an offset
        // of (0, 0, 4) with distance 2 becomes (0, 0, 2). A zero offset stays zero.
        var camLocalPos = transform.localPosition;
        var targetCamLocalPos = transform.localPosition.normalized * distance;
        RestoreParent();

        while (timer.IsRunning)
        {
            transform.SetParent(lookAtTransform);
            // Each frame blends pivot position, pivot rotation and camera offset by the same timer
            // factor, so all three arrive together.
            var t = timer.SmoothFactor;
            lookAtTransform.position = Vector3.Lerp(sourcePosition, targetLookAtPosition, t);
            lookAtTransform.rotation = Quaternion.Slerp(sourceRotation, targetLookAtRotation, t);
            transform.localPosition = Vector3.Lerp(camLocalPos, targetCamLocalPos, t);
            RestoreParent();
            yield return null;
        }

        // After the timer ends, the exact target values are set, so the final pose does not depend
        // on the last frame's factor.
        transform.SetParent(lookAtTransform);
        lookAtTransform.position = targetLookAtPosition;
        lookAtTransform.rotation = targetLookAtRotation;
        transform.localPosition = targetCamLocalPos;
        RestoreParent();
        Mode = CameraModes.Idle;
    }
    
    /// <summary>
    /// Blends the field of view from its current value to fov over AnimationDuration; it touches
    /// neither Mode nor the pivot.
    /// </summary>
    private IEnumerator AnimateToCoroutine(float fov)
    {
        var src = Camera.fieldOfView;
        var timer = new AnimationTimer(AnimationDuration);
        while (timer.IsRunning)
        {
            Camera.fieldOfView = Mathf.Lerp(src, fov, timer.SmoothFactor);
            yield return null;
        }
    }

    public void AnimateFOV(float fov)
    {
        if (_fovAnim != null)
        {
            StopCoroutine(_fovAnim);
        }
        StartCoroutine(_fovAnim = AnimateToCoroutine(fov));
    }

    /// <summary>
    /// Rolls the pivot's Z Euler angle from its starting value to zero over AnimationDuration. X
    /// and Y are reread each frame, so tumbling during the roll is kept and only the roll is
    /// blended. Unlike the move coroutine, it sets no final value after the loop.
    /// </summary>
    private IEnumerator AnimateUpCoroutine()
    {
        var src = _lookatTarget.transform.eulerAngles.z;
        var timer = new AnimationTimer(AnimationDuration);
        while (timer.IsRunning)
        {
            var a = _lookatTarget.transform.eulerAngles;
            a.z = src;
            var src1 = Quaternion.Euler(a);
            a.z = 0;
            var src2 = Quaternion.Euler(a);
            transform.SetParent(_lookatTarget.transform);
            _lookatTarget.transform.rotation = Quaternion.Slerp(src1, src2, timer.SmoothFactor);
            RestoreParent();
            yield return null;
        }
    }

    public void AnimateUp()
    {
        if (_upAnim != null)
        {
            StopCoroutine(_upAnim);
        }
        StartCoroutine(_upAnim = AnimateUpCoroutine());
    }

    /// <summary>
    /// Stops both pivot animations and flies back to the pivot pose from Start at the camera's
    /// starting distance. The pivot began at the origin, so that distance is the length of the
    /// starting camera position.
    /// </summary>
    public void GoHome()
    {
        if (_upAnim != null)
        {
            StopCoroutine(_upAnim);
        }
        if (_anim != null)
        {
            StopCoroutine(_anim);
        }

        AnimateToTarget = null;
        StartCoroutine(_anim = AnimateToCoroutine(_targetInitPosition, _targetInitRotation, (_initPosition - _targetInitPosition).magnitude));
    }

    [ContextMenu("Animate To Debug Target")]
    private void AnimateToDebugTarget()
    {
        AnimateTo(debugTarget);
    }

    /// <summary>
    /// Frames a GameObject: the pivot moves to the centre of its bounds and keeps its current
    /// rotation. The camera distance comes from the camera's fit-to-bounds helper.
    /// </summary>
    public void FocusOn(GameObject target)
    {
        this.Log("Focus on: " + target.name);
        var targetBounds = target.CalculateBounds();
        var targetPos = targetBounds.center;
        var distance = Camera.CalculateDistanceToFitBounds(targetBounds);
        if (_anim != null)
        {
            StopCoroutine(_anim);
        }
        if (_upAnim != null)
        {
            StopCoroutine(_upAnim);
        }
        StartCoroutine(_anim = AnimateToCoroutine(targetPos, _lookatTarget.transform.rotation, distance));
    }

    /// <summary>
    /// Places the pivot where the target's forward ray meets the ground, then animates there.
    /// </summary>
    public void AnimateTo(Transform target)
    {
        AnimateToTarget = target;
        const bool useTargetRotation = false;
        var destination = default(Vector3);
        var targetRotation = default(Quaternion);
        var distanceToCamera = default(float);
        // Plane through the origin with an up normal, which is the ground plane y = 0.
        var plane = new Plane(Vector3.up, 0);
        var ray = new Ray(target.position, target.forward);
        // A target on the plane uses the fallback, and so does one whose ray is parallel to the
        // plane or points away from it. Example: a target at (0, 2, 0) facing along (0, -1, 1)
        // normalized hits (0, 0, 2), which gives a camera distance of about 2.83.
        if ((target.position.y != 0) && plane.Raycast(ray, out var enter))
        {
            destination = ray.GetPoint(enter);
            // With useTargetRotation false, the pivot faces back along the target's view
            // (-forward) and keeps the target's up; a zero forward gives the identity rotation.
            targetRotation = target.forward != Vector3.zero ? (useTargetRotation ? target.rotation : Quaternion.LookRotation(-target.forward, target.up)) : Quaternion.identity;
            distanceToCamera = (target.position - destination).magnitude;
        }
        else
        {
            // Fallback: the pivot goes one unit ahead of the target and the camera distance is 1.
            destination = target.position + target.forward;
            targetRotation = target.forward != Vector3.zero ? (useTargetRotation ? target.rotation : Quaternion.LookRotation(-target.forward, target.up)) : Quaternion.identity;
            distanceToCamera = 1;
        }

        if (_anim != null)
        {
            StopCoroutine(_anim);
        }
        if (_upAnim != null)
        {
            StopCoroutine(_upAnim);
        }
        StartCoroutine(_anim = AnimateToCoroutine(destination, targetRotation, distanceToCamera));
    }

    /// <summary>
    /// Reads input once per frame after other updates: hotkeys first, then the wheel dolly, then
    /// Alt-mouse manipulation, which picks the mode and cursor.
    /// </summary>
    void LateUpdate()
    {
        var mouseLookX = Input.GetAxis("Mouse X");
        var mouseLookY = Input.GetAxis("Mouse Y");

        var mouseScrollWheel = Input.GetAxis("Mouse ScrollWheel") * this.wheelZoomSpeed * 100f;
        // GetKey is true on each frame the key is held, so holding Home or End restarts that
        // animation on every such frame. Both keys are ignored while a text field is being edited.
        if (!InputEx.IsEditingInputField() && Input.GetKey(KeyCode.Home))
        {
            GoHome();
        }

        if (!InputEx.IsEditingInputField() && Input.GetKey(KeyCode.End))
        {
            StartAnimate360();
        }

        // Current camera-to-pivot distance. The controls below scale their speed by it, so moves
        // feel alike near and far.
        var distanceToCamera = Vector3.Distance(transform.position, _lookatTarget.transform.position);

        if (this.IsInteractive && mouseScrollWheel != 0f)
        {
            // The wheel moves the camera along its view, scaled by the square root of the
            // distance. An axis value of 0.1 with wheelZoomSpeed 1 gives 10, and at distance 4 the
            // camera moves 20 units. The pivot does not move.
            transform.Translate(Vector3.forward * mouseScrollWheel * Mathf.Sqrt(distanceToCamera));
            Mode = CameraModes.Dolly;
        }

        bool altPressed = Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt);
        bool mouseOperation = Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2);

        // Manipulation needs Alt, a mouse button and IsInteractive. It stops the move or spin
        // animation but not roll levelling or the FOV animation.
        if (altPressed && this.IsInteractive && mouseOperation)
        {
            _isManipulating = mouseOperation;
            if (_anim != null)
            {
                StopCoroutine(_anim);
            }
        }
        else if (!altPressed || !mouseOperation)
            _isManipulating = false;

        var curr = DefaultCursor;
        if (_isManipulating)
        {
            // When several buttons are held, right wins over left and left over middle. The mode
            // and cursor change even if that operation is disabled.
            if (Input.GetMouseButton(1))
            {
                Mode = CameraModes.Dolly;
                if (this.DollyEnabled)
                    this.Dolly(mouseLookX, distanceToCamera);

                curr = DollyCursor;
            }
            else if (Input.GetMouseButton(0))
            {
                Mode = CameraModes.Tumble;
                if (this.TumbleEnabled)
                    this.Tumble(mouseLookX, mouseLookY, distanceToCamera);

                curr = TumbleCursor;
            }
            else if (Input.GetMouseButton(2))
            {
                Mode = CameraModes.Track;
                if (this.TrackEnabled)
                    this.Track(mouseLookX, mouseLookY, distanceToCamera);

                curr = TrackCursor;
            }
        }
        else if (mouseScrollWheel == 0f && Mode != CameraModes.Animated)
        {
            Mode = CameraModes.Idle;
        }

        // The cursor is set only when it changes, and the stored value is what the focus handler
        // reapplies.
        if (curr != _currentCursor)
        {
            Cursor.SetCursor(_currentCursor = curr, Vector2.zero, CursorMode.ForceSoftware);
        }
    }

    /// <summary>
    /// Pans camera and pivot together in the camera's right/up plane, opposite to the mouse, so the
    /// scene follows the drag. Speed grows with distance: moveSpeed 1.9 at distance 5 with x = 0.1
    /// moves the camera 0.95 units left.
    /// </summary>
    private void Track(float x, float y, float distanceToOrbit)
    {
        RestoreParent();
        float speed = this.moveSpeed * distanceToOrbit;
        Vector3 translation = Vector3.right * (-x * speed);
        Vector3 upTranslation = Vector3.up * (-y * speed);

        transform.Translate(translation);
        transform.Translate(upTranslation);

        // To Orbit Parent
        _lookatTarget.transform.Translate(translation, transform);
        _lookatTarget.transform.Translate(upTranslation, transform);
    }

    /// <summary>
    /// Orbits the camera by rotating the pivot with the camera attached. Mouse Y pitches about the
    /// pivot's own X axis, and mouse X yaws about world up.
    /// </summary>
    private void Tumble(float x, float y, float distanceToOrbit)
    {
        // A rotateSpeed below 1 becomes 1; values of 1 or more pass unchanged.
        float speed = Mathf.Clamp(this.rotateSpeed, 1f, this.rotateSpeed);

        transform.parent = _lookatTarget.transform;
        _lookatTarget.transform.Rotate(Vector3.right * (y * speed));
        _lookatTarget.transform.Rotate(Vector3.up * (x * speed), Space.World);
        RestoreParent();
    }

    /// <summary>
    /// Moves the camera along its view by the mouse X delta and keeps the pivot at least
    /// MinTargetDistance away from it.
    /// </summary>
    private void Dolly(float x, float distanceToOrbit)
    {
        RestoreParent();
        // Speed is zoomSpeed times distance / 50, clamped to 0.1..2; for example, zoomSpeed 1.2 at
        // distance 10 gives 0.24.
        float speed = Mathf.Clamp(this.zoomSpeed * (distanceToOrbit / 50f), 0.1f, 2f);

        transform.Translate(Vector3.forward * (x * speed));

        // change target pos to track camera pos
        var d = Vector3.Distance(_lookatTarget.transform.position, transform.position);
        // When the camera is closer than the minimum, the pivot is pushed along the camera's
        // forward by the shortfall, for example 0.2 - 0.05 = 0.15, so dollying in does not stop at
        // the pivot.
        if (d < MinTargetDistance)
        {
            _lookatTarget.transform.Translate(Vector3.forward * (MinTargetDistance - d), transform);
        }
    }
}
