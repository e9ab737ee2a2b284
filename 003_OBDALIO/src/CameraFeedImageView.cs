/*
 * Shows a live camera stream in a RawImage and keeps the requested stream size in line with the
 * image's on-screen size. StartStreaming stores the camera view and a new cancellation source,
 * then runs a coroutine that waits until a non-zero size can be derived, takes a bandwidth
 * allocation and starts the camera stream. Each frame after that, it copies the texture, the
 * resolution label, the upload-bounds frame and the undistortion parameters. Update compares the
 * desired allocation with the requested and granted ones and restarts the stream when they drift
 * apart. Disabling a streaming feed stops it and marks it paused, so enabling resumes it.
 */
using System.Collections;
using System.Linq;
using System.Threading;
using OBDALIO;
using OBDALIO.Unity.SDK;
using OBDALIO.MocapStudio;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Extensions = OBDALIO.Extensions;

[RequireComponent(typeof(RawImage))]
public class CameraFeedImageView : MonoBehaviour
{
    /// <summary>
    /// Requested stream size, capped by the on-screen size and the camera's resolution; the ratio
    /// Width/Height also sets the image's aspect in LateUpdate and the coroutine.
    /// </summary>
    public int Width = 640;
    public int Height = 480;

    /// <summary>
    /// GetFrameRate clamps to 10..240, so inspector values from 1 to 9 still stream at 10.
    /// </summary>
    [Range(1, 120)]
    public int FrameRate = 25;

    /// <summary>
    /// GetQuality clamps to 10..100 and passes the result as the JPEG quality of the allocation.
    /// </summary>
    [Range(25, 100)]
    public int Quality = 30;

    public bool EnableUndistort = true;

    // Feed Label
    public Text CameraIdText;
    public Text ResolutionText;
    public Text CameraIpText;

    // The Frame around the 2D UploadBounds
    public RectTransform UploadBounds2DFrame;
    public RawImage Pose2DRawImage;

    /// <summary>
    /// Screen Lock State : True for Locked, False for Unlocked
    /// </summary>
    public ServiceIndicator Lock;

    /// <summary>
    /// Rotates the camera by 180 degrees
    /// </summary>
    public Button Flip180Button;

    /// <summary>
    /// Screen Exclude State of Toggle Button
    /// </summary>
    public Button ExcludeButton;

    [Tooltip("Determines if the image should engulf the entire canvas.")]
    public bool IsFullScreen;
    public bool AutoStartOnEnabled;
    
    /// <summary>
    /// Static, so the Ctrl+Alt+U toggle is shared by every feed instance; the Changed flag lets
    /// only the first instance whose Update sees the key press flip it in a given frame.
    /// </summary>
    private static bool IsShowUploadBounds;
    private static bool IsShowUploadBoundsChanged;

    public bool VideoRecordingExcluded { get; set; }

    public RawImage RawImage
    {
        get { return _rawImage; }
    }

    public ICamera Camera
    {
        get { return _cameraView.Camera; }
    }

    public bool IsStreaming { get; private set; }

    public bool IsPaused { get; private set; }

    public bool IsLocked
    {
        get { return Lock.IsOn; }
    }

    /// <summary>
    /// The coroutine waits on this: with a rect height of 0, the upper clamp bound is 0,
    /// Mathf.Clamp returns 0 and this is false.
    /// </summary>
    private bool CanAllocateStreaming()
    {
        int streamingHeight = GetStreamingHeight();
        int streamingWidth = GetStreamingWidth();
        return streamingHeight > 0 && streamingWidth > 0;
    }
    
    /// <summary>
    /// Created on each StartStreaming, cancelled and cleared by StopStreaming; the stream start and
    /// the button handlers use its token.
    /// </summary>
    private CancellationTokenSource _cts;

    private CameraView _cameraView;
    private ICameraStream _cameraStream;
    /// <summary>
    /// Copy of the allocation the current stream was started with, compared against the allocator
    /// in Update.
    /// </summary>
    private BandwidthManager.Allocation _allocatedCameraStream;
    private RawImage _rawImage;
    private RectTransform _recTransform;
    /// <summary>
    /// A new allocator is made for each stream start; the previous one is released first.
    /// </summary>
    private BandwidthManager.Allocator _allocator;

    private void Start()
    {
        // The streaming coroutine may have run it already; the listeners are added once.
        if (_rawImage)
            return;
        // If any listed field is unassigned, setup stops here and _rawImage stays null, so the
        // coroutine calls Start again.
        if (!this.AreFieldsAssigned(nameof(CameraIdText), nameof(ResolutionText), nameof(CameraIpText), nameof(Flip180Button), nameof(ExcludeButton), nameof(UploadBounds2DFrame)))
            return;
        _rawImage = GetComponent<RawImage>();
        _recTransform = GetComponent<RectTransform>();
        Flip180Button.onClick.AddListener(OnRotate180Button_Click);
        ExcludeButton.onClick.AddListener(OnExcludeButton_Click);
    }
    
    private void Update()
    {
        AnimatedRect animatedRect = GetComponent<AnimatedRect>();
        // Re-allocation is skipped while an AnimatedRect on this object animates, so a resize in
        // progress does not restart the stream every frame.
        if (IsStreaming && (!animatedRect || !animatedRect.IsAnimating) && _cameraStream != null)
        {
            var desiredAllocation = GetDesiredAllocation();
            // Restarts when the size, rate or quality wanted now differs from what was requested,
            // or what was granted differs from what the stream uses, within the tolerance of 10
            // passed to Approximately.
            if (!desiredAllocation.Approximately(_allocator.Requested, 10) || !_allocatedCameraStream.Approximately(_allocator.Allocated, 10))
            {
                this.Log($"Resetting streaming, " +
                         $"{_allocator}, " +
                         $"{nameof(desiredAllocation)}: {desiredAllocation}, " +
                         $"{nameof(_allocatedCameraStream)}: {_allocatedCameraStream}, " +
                         $"Streaming: {_allocatedCameraStream}");
                ResetStreaming();
            }
        }

        // GetKeyDown is true for one frame only, so each Ctrl+Alt+U press flips the shared flag
        // once.
        if (InputEx.IsEditingInputField() == false && // if not using input fields
            InputEx.GetControlKeys() && InputEx.GetAltKeys() // with CTRL + ALT Keys
            && Input.GetKeyDown(KeyCode.U) && // with U Key
            IsShowUploadBoundsChanged == false) // and not changed
        {
            IsShowUploadBounds = !IsShowUploadBounds;
            IsShowUploadBoundsChanged = true;
        }
        
        // Every instance applies the shared flag each frame, so all frames show or hide together.
        UploadBounds2DFrame.gameObject.SetActive(IsShowUploadBounds);
    }

    /// <summary>
    /// Sizes the image without skewing it.
    /// </summary>
    private void LateUpdate()
    {
        // Example: 640/480 gives 1.333; full screen in a 1920x800 parent gives an adjusted width
        // of 1066.7, which is at most 1920, so the image is 1066.7x800 and the height limits it.
        float aspectRatio = (float)Width / Height;
        if (IsFullScreen)
        {
            RectTransform rectTransform = _rawImage.rectTransform;
            RectTransform parentRectTransform = rectTransform.parent as RectTransform;
            float parentWidth = parentRectTransform.rect.width;
            float parentHeight = parentRectTransform.rect.height;

            float adjustedWidth = parentHeight * aspectRatio;
            float adjustedHeight = parentWidth / aspectRatio;

            if (adjustedWidth <= parentWidth)
            {
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, adjustedWidth);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, parentHeight);
            }
            else
            {
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parentWidth);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, adjustedHeight);
            }
        }
        else
        {
            // Keeps the current height and derives the width from the aspect ratio.
            float adjustedWidth = aspectRatio * _rawImage.rectTransform.rect.height;
            _rawImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, adjustedWidth);
        }

        // Cleared after all Updates have run, so the next frame's key press can toggle again.
        IsShowUploadBoundsChanged = false;
    }
    private void OnDisable()
    {
        if (IsStreaming)
        {
            // Marks the stop as a pause so OnEnable restarts the same camera view.
            IsPaused = true;
            StopStreaming();
        }
    }

    private void OnEnable()
    {
        // Resumes a paused stream, or starts one when AutoStartOnEnabled is set and a view was
        // given earlier.
        if (IsPaused || (AutoStartOnEnabled && _cameraView != null))
            StartStreaming(_cameraView);
        IsPaused = false;
    }
    
    private async void OnRotate180Button_Click()
    {
        // Uses the current stream's token, so the call is cancelled when streaming stops.
        await Camera.Rotate180Async(_cts.Token);
    }
    
    private async void OnExcludeButton_Click()
    {
        // Reads the flag, writes its inverse, then reads it again so the indicator reflects the
        // camera's state; the indicator is on when the camera is not excluded.
        var exclude = await Camera.GetExcludeAsync(_cts.Token);
        await Camera.SetExcludeAsync(!exclude, _cts.Token);
        var indicator = ExcludeButton.GetComponent<ServiceIndicator>();
        exclude = await Camera.GetExcludeAsync(_cts.Token);
        indicator.IsOn = !exclude;
    }
    
    private int GetStreamingHeight()
    {
        // Dividing by uvRect.height converts the visible pixels to full-texture pixels. Example:
        // Height 480, rect height 300, uvRect height 0.5 and camera height 1080 give min(600,
        // 8192, 1080) = 600, so Clamp keeps 480.
        return Mathf.Clamp(Height, 10, Mathf.Min(Mathf.RoundToInt(_recTransform.rect.height / _rawImage.uvRect.height), 8192, Camera.Height));
    }
    private int GetStreamingWidth()
    {
        return Mathf.Clamp(Width, 10, Mathf.Min(Mathf.RoundToInt(_recTransform.rect.width / _rawImage.uvRect.width), 8192, Camera.Width));
    }
    private int GetQuality()
    {
        return Mathf.Clamp(Quality, 10, 100);
    }
    private int GetFrameRate()
    {
        return Mathf.Clamp(FrameRate, 10, 240);
    }
    private BandwidthManager.Allocation GetDesiredAllocation()
    {
        // Argument order is width, height, frame rate, quality.
        return new BandwidthManager.Allocation(GetStreamingWidth(), GetStreamingHeight(), GetFrameRate(), GetQuality());
    }
    
    /// <summary>
    /// Writes the camera size and lens parameters into the image's material, setting only
    /// properties its shader declares; with undistortion off, the distortion is zeroed and the
    /// principal point is the image centre.
    /// </summary>
    private void SetUndistortMaterial(ICamera camera, RawImage image)
    {
        if (!image.material)
            return;
        var mat = image.material;
        if (mat.HasProperty("_Width"))
            mat.SetFloat("_Width", camera.Width);
        if (mat.HasProperty("_Height"))
            mat.SetFloat("_Height", camera.Height);
        
        if (EnableUndistort)
        {
            if (mat.HasProperty("_DistCoeffs"))
            {
                const int size = 4;
                // A wrong length is only logged; the available coefficients are still used and
                // missing ones stay zero.
                if (camera.DistortionCoefficient?.Length != 5)
                    this.LogError($"Camera's Distortion Coefficient is missing values, length is: {camera.DistortionCoefficient?.Length ?? 0} , should be 5");
                var distCoeff = Vector4.zero;
                // The first four coefficients fill the Vector4; the fifth goes into its own float.
                for (var i = 0; i < size && i < (camera.DistortionCoefficient?.Length ?? 0); i++)
                    distCoeff[i] = camera.DistortionCoefficient[i];
                mat.SetVector("_DistCoeffs", distCoeff);
                mat.SetFloat("_DistCoeffs5", camera.DistortionCoefficient?.Length > 4 ? camera.DistortionCoefficient[4] : 0f);
            }
            if (mat.HasProperty("_FocalLengt"))
                mat.SetVector("_FocalLengt", new Vector2(camera.Intrinsic[0, 0], camera.Intrinsic[1, 1]));
            if (mat.HasProperty("_PrincipalPoint"))
            {
                var pp = new Vector2(camera.Intrinsic[0, 2], camera.Intrinsic[1, 2]);
                // A zero principal point falls back to the image centre, using integer division,
                // so a width of 641 gives 320.
                if (pp == Vector2.zero)
                    pp = new Vector2(camera.Width / 2, camera.Height / 2);
                mat.SetVector("_PrincipalPoint", pp);
            }
        }
        else
        {
            if (mat.HasProperty("_DistCoeffs"))
            {
                mat.SetVector("_DistCoeffs", Vector4.zero);
                mat.SetFloat("_DistCoeffs5", 0);
            }
            if (mat.HasProperty("_FocalLengt"))
                mat.SetVector("_FocalLengt", new Vector2(camera.Intrinsic[0, 0], camera.Intrinsic[1, 1]));
            if (mat.HasProperty("_PrincipalPoint"))
                mat.SetVector("_PrincipalPoint", new Vector2(camera.Width / 2, camera.Height / 2));
        }
    }

    private IEnumerator StreamingCoroutine(CameraView cameraView, CancellationToken token)
    {
        // Runs setup when StartStreaming is called before Unity has called Start.
        if (!_rawImage)
            Start();
        if (!enabled)
            yield break;
        // Waits until layout and camera report a size that gives a non-zero width and height.
        yield return new WaitUntil(() => CanAllocateStreaming());
        _allocator?.Release();
        _allocator = new BandwidthManager.Allocator(Camera.Id, GetDesiredAllocation());
        // Cloned so that Update can detect later changes in what the allocator grants.
        _allocatedCameraStream = _allocator.Allocated.Clone();

        this.Log($"Starting stream: {_allocator}");
        var streamingTask = cameraView.Camera.StartStreamingAsync(_allocatedCameraStream.Width,
            _allocatedCameraStream.Height, 
            _allocatedCameraStream.FrameRate, 
            _allocatedCameraStream.JpgQuality, 
            _cts.Token);
        // Yields each frame until the start task completes, without blocking the main thread.
        yield return streamingTask.WaitUntilCompleted();
        _cameraStream = streamingTask.Result;
        CameraIdText.text = Camera.Id;
        _rawImage.texture = _cameraStream.Texture;
        _rawImage.enabled = true;
        // Copies the material so the per-camera values written by SetUndistortMaterial do not
        // change other images sharing it.
        _rawImage.material = new Material(_rawImage.material);
        // Runs once per frame until the stream ends; then IsStreaming is cleared below.
        while (_cameraStream.IsStreaming)
        {
            yield return null;
            ResolutionText.text = $"{Camera.Width}x{Camera.Height}@{_cameraStream.ActualFrameRate:N0}";
            UpdateUploadBounds(_cameraStream.UploadedBounds2D);
            float aspectRatio = (float)Width / Height;
            float adjustedWidth = aspectRatio * _rawImage.rectTransform.rect.height;

            _rawImage.texture = _cameraStream.Texture;
            _rawImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, adjustedWidth);
            SetUndistortMaterial(cameraView.Camera, _rawImage);
        }
        IsStreaming = false;
        Debug.Log($"Stopping camera feed camera: {cameraView.Camera.Id}@{cameraView.Camera.Endpoint} resolution: {_cameraStream.Width}x{_cameraStream.Height}@{_cameraStream.FrameRate} Quality: {_cameraStream.Quality}");
    }

    private void UpdateUploadBounds(Bounds uploadBounds)
    {
        // Converts pixel bounds, with y pointing down, into anchors, with y pointing up. Example:
        // camera 640x480 and bounds x 160..480, y 120..360 give anchors (0.25, 0.25) to (0.75,
        // 0.75).
        UploadBounds2DFrame.anchorMin = new Vector2(uploadBounds.min.x / Camera.Width, (1f - uploadBounds.max.y / Camera.Height));
        UploadBounds2DFrame.anchorMax = new Vector2(uploadBounds.max.x / Camera.Width, (1f - uploadBounds.min.y / Camera.Height));
        
        Rect viewRect = new Rect(UploadBounds2DFrame.anchorMin.x, UploadBounds2DFrame.anchorMin.y,
            UploadBounds2DFrame.anchorMax.x - UploadBounds2DFrame.anchorMin.x,
            UploadBounds2DFrame.anchorMax.y - UploadBounds2DFrame.anchorMin.y);
            
        Rect uvRect = _rawImage.uvRect;
        // With an empty uvRect the anchors stay relative to the full image.
        if (uvRect.width <= 0 || uvRect.height <= 0)
        {
            return;
        }
        
        // Re-expresses the anchors relative to the visible uvRect. Example: uvRect x 0.25, width
        // 0.5 turns left 0.25 into 0 and right 0.75 into 1.
        float localizedLeft = (viewRect.xMin - uvRect.xMin) / uvRect.width;
        float localizedRight = (viewRect.xMax - uvRect.xMin) / uvRect.width;
        float localizedBottom = (viewRect.yMin - uvRect.yMin) / uvRect.height;
        float localizedTop = (viewRect.yMax - uvRect.yMin) / uvRect.height;
        
        UploadBounds2DFrame.anchorMin = new Vector2(localizedLeft, localizedBottom);
        UploadBounds2DFrame.anchorMax = new Vector2(localizedRight, localizedTop);
    }
    
    public void StartStreaming(CameraView cameraView)
    {
        // A running stream is stopped first, so its allocation, stream and coroutine are released
        // before the new start.
        if (IsStreaming)
        {
            StopStreaming();
        }
        _cameraView = cameraView;
        // Set before the coroutine starts, so OnDisable and Update treat the feed as streaming
        // while the coroutine waits.
        IsStreaming = true;
        
        _cts = new CancellationTokenSource();
        CameraIdText.text = Camera.Id;
        CameraIpText.text = Camera.Ip;

        StartCoroutine(StreamingCoroutine(_cameraView, _cts.Token));
    }

    public void StopStreaming()
    {
        if (!IsStreaming)
        {
            this.LogWarning($"Stopping failed. Error: Not Streaming! Details: camera feed: {Camera?.Ip}@{Camera?.Endpoint} Resolution: {_cameraStream?.Width}x{_cameraStream?.Height}@{_cameraStream?.FrameRate} Quality: {_cameraStream?.Quality}");
            return;
        }
        this.Log($"Stopping camera feed ip: {Camera.Ip} Camera: {Camera.Id} Resolution: {_cameraStream?.Width}x{_cameraStream?.Height}@{_cameraStream?.FrameRate} Quality: {_cameraStream?.Quality}");
        // Cancels pending camera calls, releases the bandwidth allocation, stops the stream, then
        // ends this behaviour's coroutines.
        _cts?.Cancel();
        _cts = null;
        _allocator?.Release();
        _cameraStream?.Stop();
        _cameraStream = null;
        StopAllCoroutines();
        IsStreaming = false;
    }

    public void ResetStreaming()
    {
        if (!IsStreaming)
        {
            Debug.LogWarning($"Failed in ResetStreaming. Camera feed is not streaming!");
            return;
        }
        // StartStreaming stops the current stream first, and the new coroutine takes a fresh
        // allocation from the current size.
        StartStreaming(_cameraView);
    }
}
