/*
 * Shows the cameras a provider reports as gizmos in a 3D viewport, each with an indicator and an
 * optional live feed, and lets the user look through one camera or change camera image settings. A
 * coroutine started in Start polls CameraProvider and reuses, creates or destroys CameraView
 * objects across two maps: _cameraViewByGizmo keeps every live view between polls, while
 * CameraViewByCameraId is rebuilt on each successful poll. Update handles per-frame hover,
 * shortcuts, frame-rate balancing, full-screen sizing and search filtering, and does nothing until
 * the first view exists. Looking through a camera runs one coroutine at a time that flies the
 * viewport camera to the gizmo and streams into the shared CameraFeedImage. Slider edits and
 * copy/paste send named field values to cameras over gRPC clients from the default provider,
 * passing _updateCTS, which OnDestroy cancels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.MocapStudio;
using OBDALIO.MocapUI;
using OBDALIO.Unity.SDK;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public class CameraVisulizationContorller : MonoBehaviour {
  /// <summary>
  /// Rebuilt from scratch on every successful poll and keyed by camera Id, so it lists only cameras
  /// of the latest result; a repeated Id within one result would make Dictionary.Add throw.
  /// </summary>
  public Dictionary<string, CameraView> CameraViewByCameraId { get; private set; } = new Dictionary<string, CameraView>();

  public Dictionary<GameObject, CameraView> CameraViewByGizmo => _cameraViewByGizmo;

  /// <summary>
  /// The camera whose feed fills the viewport; set by StartViewportFeedCoroutine after the fly-to
  /// animation and cleared when that feed ends.
  /// </summary>
  public CameraView ViewportCameraView { get; private set; }

  private float _orgFOV;
  private Vector2 _orgPrincipalPoint;
  private CameraFeedImageView _cameraFeedImageView;

  private CameraFeedImageView _fullScreenCameraFeedImageView;

  /// <summary>
  /// Position in the Id-sorted list used by PageUp/PageDown cycling; -1 makes the first PageUp land
  /// on index 0.
  /// </summary>
  private int _cameraIndex                               = -1;
  /// <summary>
  /// Ends the polling loop and is passed to every gRPC field call and provider wait.
  /// </summary>
  private readonly CancellationTokenSource _updateCTS    = new CancellationTokenSource();
  private IEnumerator                      _blurFullScreenCoroutine;
  /// <summary>
  /// Held so OnShowViewportFeed can stop a running look-through before starting the next, keeping
  /// one at a time.
  /// </summary>
  private IEnumerator                      _startViewportFeedCoroutine;
  private Color                            _blurTintColor;
  private CVSCameraProvider                _defaultCameraProvider;
  private GameObject                       _gizmosParent;
  private GameObject                       _labelParent;
  public ICameraProvider OverrideCameraProvider { get; set; } = null;

  /// <summary>
  /// The override replaces the default only for camera polling; field reads and writes go through
  /// the sliders or _defaultCameraProvider clients.
  /// </summary>
  public ICameraProvider CameraProvider => OverrideCameraProvider ?? _defaultCameraProvider;

  /// <summary>
  /// Holds every live view across polls, keyed by gizmo GameObject so a raycast hit on a gizmo maps
  /// straight back to its view; a view leaves it only when a poll no longer reports its unique id.
  /// </summary>
  private readonly Dictionary<GameObject, CameraView> _cameraViewByGizmo = new Dictionary<GameObject, CameraView>();

  [Header( "Gizmos" )]
  public GameObject CameraGizmoPrefab;

  public string GizmoLayerName;

  public ServiceIndicator RecordingIndicator;

  public Color GizmoNormalColor                 = Color.white;
  public Color GizmoVideoRecordingExcludedColor = Color.gray;
  public Color GizmoVideoRecordingIncludedColor = Color.blue;
  public Color GizmoHighlightColor              = Color.blue;

  [Header( "Camera Feed Panel" )]
  public ServiceIndicator    CameraIndicatorPrefab;
  public CameraFeedImageView CameraFeedImagePrefab;
  public RectTransform       CameraIndicatorsPanel;
  public RectTransform       CameraFeedPanel;
  [Header( "Stream Settings" )]
  public int   Width   = 640;
  public int   Height = 480;
  [Range( 1, 120 )]
  public int FrameRate        = 90;
  [Range( 25, 100 )]
  public int Quality          = 65;
  /// <summary>
  /// Budgets that BalanceStreamingFrameRate splits evenly across active feeds before clamping.
  /// </summary>
  public int FrameRatePool    = 270;
  public int QualityPool      = 260;
  /// <summary>
  /// Unity's RangeInt takes a start and a length, so end is start + length: frame rates run 10 to
  /// 90 and quality 30 to 65.
  /// </summary>
  public RangeInt FrameRateRange = new RangeInt( 10, 80 );
  public RangeInt QualityRange   = new RangeInt( 30, 35 );
  /// <summary>
  /// Caps each feed's width × height × frame rate; the default works out to 62,914,560 pixels per
  /// second.
  /// </summary>
  public int MaxPixelsPerSecond = 1024 * 768 * 80;

  [Header( "Viewport" )]
  public FreeCameraView  ViewportCamera;
  public RectTransform   Viewport;
  public RectTransform   CameraFeedViewport;
  public RawImage        CameraFeedImage;
  public GameObject      Grid;
  public RectTransform   FullScreenImage;
  public Image           BlurFullScreenImage;
  public bool            ShowCameraGizmos = true;

  [Header( "Buttons" )]
  public InputField SearchBarInput;
  public ServiceIndicator UndistortToggleButton;
  public Button     ShowAllButton;
  public Button     HideAllButton;
  public Button     InverseButton;

  [Header( "Camera Settings" )]
  public ServiceIndicator CameraSettingsPanelToggle;

  public Button CopySettingsButton;
  public Button PasteSettingsButton;
  public SliderInput ExposureSlider;
  public SliderInput GammaSlider;
  public SliderInput GainSlider;
  public SliderInput ContrastSlider;
  public SliderInput SaturationSlider;
  public SliderInput RGainSlider;
  public SliderInput GGainSlider;
  public SliderInput BGainSlider;
  /// <summary>
  /// When true, slider changes and setting reads target only cameras that have a feed open;
  /// otherwise every known camera.
  /// </summary>
  public bool ApplySettingsOnSelected = true;


  /// <summary>
  /// Returns -1 for an unknown field name under an override, or when no views exist. With an
  /// override set, the value comes from the matching slider instead of a camera, so a copy then
  /// reads back what the sliders show.
  /// </summary>
  private async Task<double> GetFieldValue( CameraView cameraView, string fieldName ) {
    if ( OverrideCameraProvider != null ) {
      return fieldName switch {
        "ExposureTime" => ExposureSlider.GetValue(),
        "Gamma" => GammaSlider.GetValue(),
        "Gain" => GainSlider.GetValue(),
        "Contrast" => ContrastSlider.GetValue(),
        "Saturation" => SaturationSlider.GetValue(),
        "GainR" => RGainSlider.GetValue(),
        "GainG" => GGainSlider.GetValue(),
        "GainB" => BGainSlider.GetValue(),
        _ => -1d
      };
    }
    
    if (CameraViewByGizmo.Any() == false) {
      return -1d;
    }

    // Asks the camera's own endpoint for the value; a null response leaves the -1 default in
    // place.
    string cameraId = cameraView.Camera.Id;
    var clientInfo = _defaultCameraProvider.GetClient( cameraView.Camera.Endpoint );
    CameraFeedService.CameraFeedServiceClient client = clientInfo.Client;
    string endpoint = clientInfo.Endpoint;
    var request = new GetCvsCameraField {
      Id        = cameraId,
      FieldName = fieldName
    };
    var response = await client.GetFieldValueAsync( request, cancellationToken: _updateCTS.Token );

    var value = -1d;
    if ( response != null ) {
      value = response.Value;
      this.Log( $"Completed successfully with value: {fieldName} = {value} from source camera: {cameraId}@{endpoint}." );
    }
    else {
      this.LogError( $"Get Field {fieldName} Response is null for camera: {cameraId}@{endpoint}." );
    }
    return value;

  }
  
  /// <summary>
  /// Writes one named field to one camera; does nothing but log a warning under an override
  /// provider or when the camera has no endpoint.
  /// </summary>
  private async Task SetFieldValue( CameraView cameraView, string fieldName, double value ) {
    if ( OverrideCameraProvider != null ) {
      this.LogWarning( $"Cannot set {fieldName} = {value} for camera {cameraView.Camera.Id}, camera provider has been overtrodden." );
      return;
    }
    if ( string.IsNullOrEmpty( cameraView.Camera.Endpoint ) ) {
      this.LogWarning( $"Camera: {cameraView.Camera.Id} endpoint is empty." );
      return;
    }

    string cameraId = cameraView.Camera.Id;
    
    var clientInfo = _defaultCameraProvider.GetClient( cameraView.Camera.Endpoint );
    CameraFeedService.CameraFeedServiceClient client = clientInfo.Client;
    string endpoint = clientInfo.Endpoint;
    var request = new SetCvsCameraField {
      Id        = cameraId,
      FieldName = fieldName,
      Value = value
    };
    var response = await client.SetFieldValueAsync( request, cancellationToken: _updateCTS.Token );

    if ( response != null ) {
      Debug.Log( $"Successfully changed {fieldName} field to {value} for camera: {cameraId}@{endpoint}." );
    }
    else {
      Debug.LogError( $"Failed in {GetType().Name}.OnFieldValueChanged. Set Field Response is null for camera: {cameraId}@{endpoint}." );
    }
  }
  
  /// <summary>
  /// Sends the value to each target camera in turn, each write finishing before the next starts.
  /// </summary>
  private async Task OnFieldValueChanged( string fieldName, double value ) {
    foreach ( var cameraView in ApplySettingsOnSelected ? GetSelectedCameraViews() : GetAllCameraViews() ) {
      await SetFieldValue( cameraView, fieldName, value );
    }
  }
  
  /// <summary>
  /// Fills the sliders from the first selected camera, or from the first camera when
  /// ApplySettingsOnSelected is false. The reads are awaited one after another, so each slider
  /// updates as its value arrives; filling a slider writes nothing back to the cameras.
  /// </summary>
  private async Task RetrieveCameraSettings() {
    var cameraView = ( ApplySettingsOnSelected ? GetSelectedCameraViews() : GetAllCameraViews() ).FirstOrDefault();
    if ( cameraView == null || OverrideCameraProvider != null) {
      return;
    }

    // Each read finishes before the next starts; a failed read's -1 is shown on the slider as is.
    ExposureSlider.SetValue( ( float )( await GetFieldValue( cameraView, "ExposureTime" ) ), invokeEvent: false );
    GammaSlider.SetValue( ( float )( await GetFieldValue( cameraView, "Gamma" ) ), invokeEvent: false );
    GainSlider.SetValue( ( float )( await GetFieldValue( cameraView, "Gain" ) ), invokeEvent: false );
    ContrastSlider.SetValue( ( float )( await GetFieldValue( cameraView, "Contrast" ) ), invokeEvent: false );
    SaturationSlider.SetValue( ( float )( await GetFieldValue( cameraView, "Saturation" ) ), invokeEvent: false );
    RGainSlider.SetValue( ( float )( await GetFieldValue( cameraView, "GainR" ) ), invokeEvent: false );
    GGainSlider.SetValue( ( float )( await GetFieldValue( cameraView, "GainG" ) ), invokeEvent: false );
    BGainSlider.SetValue( ( float )( await GetFieldValue( cameraView, "GainB" ) ), invokeEvent: false );
  }

  /// <summary>
  /// Keeps the settings toggle usable only while some target camera exists; otherwise disables it
  /// and closes the panel.
  /// </summary>
  private void UpdateSettingsVisibility() {
    var settingsButton = CameraSettingsPanelToggle.GetComponent<Button>();
    var hasSelectedCameras = ( ApplySettingsOnSelected ? GetSelectedCameraViews() : GetAllCameraViews() ).Any();
    if ( hasSelectedCameras ) {
      // Sliders are re-read only on the disabled-to-enabled transition, shortly after via Invoke,
      // so polls that leave the selection unchanged do not keep re-reading the cameras.
      if ( settingsButton.interactable == false ) {
        Invoke( nameof( RetrieveCameraSettings ), 0.01f );
      }

      CameraSettingsPanelToggle.GetComponent<Button>().interactable = true;
    }
    else {
      settingsButton.interactable      = false;
      CameraSettingsPanelToggle.IsOn = false;
    }
  }

  /// <summary>
  /// Snapshots all eight values of the first selected camera into a closure, so later changes to
  /// that camera do not alter what gets pasted.
  /// </summary>
  private async Task OnCopySettingsButton_Click() {
    if ( GetSelectedCameraViews().Any() == false ) {
      this.Log( "Cannot copy, noting is selected." );
      return;
    }

    var selectedCameraView = GetSelectedCameraViews().First();
    var ExposureTime       = await GetFieldValue( selectedCameraView, "ExposureTime" );
    var Gamma              = await GetFieldValue( selectedCameraView, "Gamma" );
    var Gain               = await GetFieldValue( selectedCameraView, "Gain" );
    var Contrast           = await GetFieldValue( selectedCameraView, "Contrast" );
    var Saturation         = await GetFieldValue( selectedCameraView, "Saturation" );
    var GainR              = await GetFieldValue( selectedCameraView, "GainR" );
    var GainG              = await GetFieldValue( selectedCameraView, "GainG" );
    var GainB              = await GetFieldValue( selectedCameraView, "GainB" );
    // The action sets the sliders with the event flag on, where the other SetValue calls pass
    // false, so the values reach the cameras through the slider handlers; the sliders are then
    // re-read from the cameras.
    _pasteAction = async pastedCameraView => {
      ExposureSlider.SetValue( ExposureTime, true );
      GammaSlider.SetValue( Gamma, true );
      GainSlider.SetValue( Gain, true );
      ContrastSlider.SetValue( Contrast, true );
      SaturationSlider.SetValue( Saturation, true );
      RGainSlider.SetValue( GainR, true );
      GGainSlider.SetValue( GainG, true );
      BGainSlider.SetValue( GainB, true );
      await RetrieveCameraSettings();
    };
  }

  private CameraView[] GetAllCameraViews() => _cameraViewByGizmo.Values.ToArray();
  /// <summary>
  /// A view counts as selected when it has a feed open; Unity's bool conversion also treats a
  /// destroyed FeedView as absent.
  /// </summary>
  private CameraView[] GetSelectedCameraViews() => _cameraViewByGizmo.Values.Where( i => i.FeedView ).ToArray();

  private Func<CameraView, Task> _pasteAction;

  /// <summary>
  /// Requires a prior copy. Runs the stored action once per selected camera, and each run goes
  /// through the sliders, so the target set is whatever OnFieldValueChanged picks.
  /// </summary>
  private async Task OnPasteSettingsButton_Click() {
    if ( GetAllCameraViews().Any() == false ) {
      this.Log( "Cannot paste, noting is selected." );
      return;
    }

    if ( _pasteAction == null ) {
      this.Log( "Cannot paste, nothing was copied." );
      return;
    }

    foreach ( var cameraView in GetSelectedCameraViews() ) {
      await _pasteAction( cameraView );
    }
  }

  /// <summary>
  /// Wires copy/paste and, for each slider, two handlers: ValueChanged pushes live values to
  /// cameras, and OnEndEdit records the finished edit as one undo step. The field-name strings must
  /// match the ones GetFieldValue reads.
  /// </summary>
  private void InitCameraSettingSliders() {
    CopySettingsButton.onClick.AddListener( async () => {
      await OnCopySettingsButton_Click();
    } );
    PasteSettingsButton.onClick.AddListener( async () => {
      await OnPasteSettingsButton_Click();
    } );
    ExposureSlider.ValueChanged += async ( sender, e ) => {
      await OnFieldValueChanged( "ExposureTime", e.NewValue );
    };
    GammaSlider.ValueChanged += async ( sender, e ) => {
      await OnFieldValueChanged( "Gamma", e.NewValue );
    };
    GainSlider.ValueChanged += async ( sender, e ) => {
      await OnFieldValueChanged( "Gain", e.NewValue );
    };
    ContrastSlider.ValueChanged += async ( sender, e ) => {
      await OnFieldValueChanged( "Contrast", e.NewValue );
    };
    SaturationSlider.ValueChanged += async ( sender, e ) => {
      await OnFieldValueChanged( "Saturation", e.NewValue );
    };
    RGainSlider.ValueChanged += async ( sender, e ) => {
      await OnFieldValueChanged( "GainR", e.NewValue );
    };
    GGainSlider.ValueChanged += async ( sender, e ) => {
      await OnFieldValueChanged( "GainG", e.NewValue );
    };
    BGainSlider.ValueChanged += async ( sender, e ) => {
      await OnFieldValueChanged( "GainB", e.NewValue );
    };

    ExposureSlider.OnEndEdit += ( sender, e ) => {
      OnSliderInput_EndEdit( "ExposureTime", e );
    };
    GammaSlider.OnEndEdit += ( sender, e ) => {
      OnSliderInput_EndEdit( "Gamma", e );
    };
    GainSlider.OnEndEdit += ( sender, e ) => {
      OnSliderInput_EndEdit( "Gain", e );
    };
    ContrastSlider.OnEndEdit += ( sender, e ) => {
      OnSliderInput_EndEdit( "Contrast", e );
    };
    SaturationSlider.OnEndEdit += ( sender, e ) => {
      OnSliderInput_EndEdit( "Saturation", e );
    };
    RGainSlider.OnEndEdit += ( sender, e ) => {
      OnSliderInput_EndEdit( "GainR", e );
    };
    GGainSlider.OnEndEdit += ( sender, e ) => {
      OnSliderInput_EndEdit( "GainG", e );
    };
    BGainSlider.OnEndEdit += ( sender, e ) => {
      OnSliderInput_EndEdit( "GainB", e );
    };
  }

  /// <summary>
  /// The undo label shows old and new values in the slider's own format. Both branches set the
  /// slider without its event and send the value themselves, so each branch issues one write per
  /// target camera.
  /// </summary>
  private void OnSliderInput_EndEdit( string fieldName, SliderInput.SliderInputEventArgs e ) {
    UndoManager.Execute( $"Change {fieldName} " +
                         $"{e.OldValue.ToString( e.Input.Format )} >> " +
                         $"{e.NewValue.ToString( e.Input.Format )}",
      async () => {
        e.Input.SetValue( e.NewValue, invokeEvent: false );
        await OnFieldValueChanged( fieldName, e.NewValue );
      },
      async () => {
        e.Input.SetValue( e.OldValue, invokeEvent: false );
        await OnFieldValueChanged( fieldName, e.OldValue );
      } );
  }
  /// <summary>
  /// Builds the parts for a newly reported camera: a gizmo under the shared gizmo parent on
  /// GizmoLayerName, and an indicator showing Id and Ip whose toggle button opens or closes that
  /// camera's feed.
  /// </summary>
  private CameraView CreateCameraView( ICamera camera ) {
    var gizmo       = Instantiate( CameraGizmoPrefab, _gizmosParent.transform );
    var cameraView  = new CameraView( camera, gizmo, Instantiate( CameraIndicatorPrefab, CameraIndicatorsPanel ) );
    cameraView.Gizmo.SetLayer( GizmoLayerName );

    var cameraInfo = cameraView.Indicator.GetComponent<CameraIndicatorView>();
    cameraInfo.IdText.text = cameraView.Camera.Id;
    cameraInfo.IpText.text = cameraView.Camera.Ip;

    cameraView.Indicator.ToggleButton.onClick.AddListener( () => {
      OnToggleStream( cameraView );
    } );
    return cameraView;
  }

  /// <summary>
  /// Loops until _updateCTS is cancelled. The snapshot keyed by unique id lets a view survive even
  /// though the Id-keyed map is rebuilt each pass.
  /// </summary>
  private IEnumerator UpdateCameraVisCoroutine() {
    while ( true ) {
      if ( _updateCTS.Token.IsCancellationRequested ) {
        break;
      }

      var cameraViewByUniqueId = CameraViewByCameraId.Values.ToDictionary( cv => cv.Camera.GetUniqueId() );
      
      var getTask = CameraProvider.GetCamerasAsync( _updateCTS.Token );
      yield return OBDALIO.Unity.SDK.Extensions.WaitUntilCompleted( getTask );
      // A cancelled or failed fetch leaves all views and maps as they were and retries after one
      // frame; the check at the loop top ends the loop after OnDestroy.
      if ( getTask.IsCanceled ) {
        this.LogWarning( "GetCamerasAsync cancelled." );
        yield return null;
        continue;
      }

      if ( getTask.IsFaulted ) {
        this.LogError( $"GetCamerasAsync failed. Error: {getTask.Exception.Message}" );
        yield return null;
        continue;
      }

      CameraViewByCameraId.Clear();
      foreach ( var camera in getTask.Result ) {
        // Known cameras reuse their view; new ones get a view registered by gizmo. Every view then
        // takes the latest camera data.
        if ( !cameraViewByUniqueId.TryGetValue( camera.GetUniqueId(), out var cameraView ) ) {
          cameraView = CreateCameraView( camera );

          _cameraViewByGizmo.Add( cameraView.Gizmo, cameraView );
        }

        cameraView.Update( camera );

        CameraViewByCameraId.Add( camera.Id, cameraView );
      }

      // Views from the snapshot whose unique id is absent from this result are unregistered and
      // destroyed. Example: snapshot {A, B}, result {B, C}: C is created, B reused, A destroyed.
      var cameraListSet = CameraViewByCameraId.Values.ToDictionary( kv => kv.Camera.GetUniqueId() );
      foreach ( var v in cameraViewByUniqueId.Values ) {
        if ( cameraListSet.ContainsKey( v.Camera.GetUniqueId() ) == false ) {
          _cameraViewByGizmo.Remove( v.Gizmo );
          v.Destroy();
        }
      }

      UpdateSettingsVisibility();

      // Checking the task once per frame lets the coroutine wait without blocking; since
      // IsCompleted is also true for a faulted or cancelled task, the loop polls again either way.
      var updateWaitTask = CameraProvider.WaitForUpdate( _updateCTS.Token, 100f );

      while ( !updateWaitTask.IsCompleted ) {
        yield return null;
      }
    }
  }

  /// <summary>
  /// Animates blur radius and tint from the material's current values, so a reversal mid-animation
  /// continues from where it stands. Blurring out goes to radius 20 and the tint captured in Start;
  /// blurring in goes to radius 1 and white.
  /// </summary>
  private IEnumerator ToggleBlurFullScreenCoroutine( bool isBlurOut ) {
    BlurFullScreenImage.enabled = true;
    var  material      = BlurFullScreenImage.material;
    float sourceBlur    = material.GetFloat( "_Radius" );
    float targetBlur    = isBlurOut ? 20f : 1f;
    Color sourceTintColor = BlurFullScreenImage.material.GetColor( "_TintColor" );
    Color targetTintColor = isBlurOut ? _blurTintColor : Color.white;

    var time = new AnimationTimer( 0.4f );
    while ( time.IsRunning ) {
      float t = time.SmoothFactor;
      BlurFullScreenImage.material.SetFloat( "_Radius", Mathf.Lerp( sourceBlur, targetBlur, t ) );
      BlurFullScreenImage.material.SetColor( "_TintColor", Color.Lerp( sourceTintColor, targetTintColor, t ) );
      yield return null;
    }

    // The image stays enabled only after blurring out, where its click handler from Start exits
    // full screen.
    BlurFullScreenImage.enabled = isBlurOut;
    _blurFullScreenCoroutine = null;
  }

  /// <summary>
  /// Stops any running blur first so two animations never write the same material at once.
  /// </summary>
  private void StartBlurFullScreen( bool isBlurOut ) {
    if ( _blurFullScreenCoroutine != null ) {
      StopCoroutine( _blurFullScreenCoroutine );
    }


    StartCoroutine( _blurFullScreenCoroutine = ToggleBlurFullScreenCoroutine( isBlurOut ) );
  }

  /// <summary>
  /// Returns every open feed to its grid slot by clearing its override target, and resets and
  /// disables its zoom; it runs before every stream toggle and on Escape.
  /// </summary>
  private void ExitFullScreen() {
    StartBlurFullScreen( false );

    foreach ( var cameraView in _cameraViewByGizmo.Values ) {
      if ( cameraView.FeedView ) {
        cameraView.FeedView.GetComponent<AnimatedRect>().OverrideTarget = null;
        cameraView.FeedView.EnsureComponent<ZoomTest>().ResetZoom();
        cameraView.FeedView.EnsureComponent<ZoomTest>().enabled = false;
      }
    }

    _fullScreenCameraFeedImageView = null;
  }


  private void OnToggleStream( CameraView cameraView ) {
    ExitFullScreen();

    if ( cameraView.FeedView ) {
      cameraView.DestroyFeed();
    }
    else {
      // The empty holder is the grid slot laid out in CameraFeedPanel; the feed lives in the
      // panel's parent and an AnimatedRect follows the holder, which lets the feed leave the slot
      // for full screen.
      var holder = new GameObject( cameraView.Camera.Id );
      holder.EnsureComponent<RectTransform>();
      holder.transform.SetParent( CameraFeedPanel );

      var camFeedView = Instantiate( CameraFeedImagePrefab, CameraFeedPanel.parent );
      // Width follows the camera's aspect at the configured height, e.g. 480 × 16/9 = 853.3,
      // rounded to 853.
      camFeedView.Width     = Mathf.RoundToInt( Height * cameraView.Camera.AspectRatio );
      camFeedView.Height    = Height;
      camFeedView.FrameRate = FrameRate;
      camFeedView.Quality   = Quality;
      camFeedView.StartStreaming( cameraView );

      var animRect = camFeedView.EnsureComponent<AnimatedRect>();
      animRect.Target = holder.transform as RectTransform;
      camFeedView.transform.position                    = holder.transform.position;
      camFeedView.GetComponent<RectTransform>().sizeDelta = holder.GetComponent<RectTransform>().sizeDelta;

      cameraView.FeedView = camFeedView;

      // The grid takes the widest open feed's aspect ratio for its slots.
      CameraFeedPanel.EnsureComponent<DynamicGrid>().AspectRatio = _cameraViewByGizmo.Values.Where( i => i.FeedView ).Max( i => i.Camera.AspectRatio );
      camFeedView.EnableUndistort = UndistortToggleButton.IsOn;
      // A click on a feed not already full screen makes it the full-screen feed: others return to
      // the grid, the target is sized, zoom is enabled, the blur fades in, and blur and feed move
      // to last sibling so they draw over the rest of the UI.
      camFeedView.EnsureComponent<PointerClickHandler>().OnAnyClick += ( sender, e ) => {
        if ( !animRect.OverrideTarget ) {
          ExitFullScreen();
          _fullScreenCameraFeedImageView = camFeedView;
          UpdateFullScreenTarget();
          animRect.OverrideTarget                = FullScreenImage;
          camFeedView.EnsureComponent<ZoomTest>().enabled = true;
          camFeedView.EnsureComponent<ZoomTest>().ResetZoom();
          StartBlurFullScreen( true );

          BlurFullScreenImage.GetComponent<RectTransform>().SetAsLastSibling();
          animRect.GetComponent<RectTransform>().SetAsLastSibling();
        }
      };
    }

    // Recomputed after closing too, since removing the widest feed changes the maximum; skipped
    // when none remain because Max throws on an empty sequence.
    var viewportStreamingCameras = _cameraViewByGizmo.Values.Where( i => i.FeedView != null );
    if ( viewportStreamingCameras.Any() ) {
      CameraFeedPanel.EnsureComponent<DynamicGrid>().AspectRatio = viewportStreamingCameras.Max( i => i.Camera.AspectRatio );
    }

    UpdateSettingsVisibility();
  }

  /// <summary>
  /// Decides each frame whether the look-through loop continues. A locked feed always continues;
  /// otherwise the feed must be streaming or paused, Escape not pressed this frame, and the
  /// viewport camera idle, steered with control keys held, or flying to this camera's gizmo.
  /// </summary>
  private bool IsStreamingCameraFeed( CameraView cameraView ) {
    if ( cameraView?.Gizmo == null ) {
      return false;
    }

    var isStreaming = _cameraFeedImageView && ( _cameraFeedImageView.IsStreaming || _cameraFeedImageView.IsPaused );
    var isEscapeNotPressed = !Input.GetKeyDown( KeyCode.Escape );
    var isIdle = ViewportCamera.Mode == FreeCameraView.CameraModes.Idle;
    var isPressingControlKeys = InputEx.GetControlKeys();
    var isAnimatingForThisCamera = ViewportCamera.Mode == FreeCameraView.CameraModes.Animated &&
                                   ViewportCamera.AnimateToTarget == cameraView.Gizmo.transform;
    var isInProperMode = isIdle ||
                         isPressingControlKeys ||
                         isAnimatingForThisCamera;
    return _cameraFeedImageView.IsLocked || isStreaming && isEscapeNotPressed && isInProperMode;
  }

  /// <summary>
  /// Poses within 0.001 units and 0.1 degrees count as equal, so small float drift after the fly-to
  /// still reads as aligned.
  /// </summary>
  private bool IsSameTransform( Transform a, Transform b ) {
    var isCloseEnough = Vector3.Distance( a.position, b.position ) < 0.001f;
    var isCloseAngle = Quaternion.Angle( a.rotation, b.rotation ) < 0.1f;
    return isCloseEnough && isCloseAngle;
  }

  /// <summary>
  /// When OnShowViewportFeed stops this mid-run, the cleanup at its end is skipped, so the block at
  /// the top undoes the previous camera's look-through state instead.
  /// </summary>
  private IEnumerator StartViewportFeedCoroutine( CameraView cameraView ) {
    Canvas canvas = _cameraFeedImageView.GetComponentInParent<Canvas>();
    if ( ViewportCameraView != null ) {
      if ( _cameraFeedImageView ) {
        _cameraFeedImageView.StopStreaming();
      }

      canvas.renderMode      = RenderMode.ScreenSpaceCamera;
      CameraFeedImage.gameObject.SetActive( false );
      Grid.SetActive( true );
      ViewportCameraView.Gizmo.SetActive( true );
      ViewportCameraView.ViewportFeedView = null;
      ViewportCameraView                  = null;
    }

    AnimateTo( cameraView );
    yield return new WaitUntil( () => ViewportCamera.Mode != FreeCameraView.CameraModes.Animated );

    ViewportCameraView = cameraView;
    // If the user took over the viewport camera during the flight, the feed is not started.
    if ( ViewportCamera.Mode != FreeCameraView.CameraModes.Idle ) {
      yield break;
    }

    // refresh canvas
    canvas.renderMode = RenderMode.ScreenSpaceCamera;
    yield return null;
    canvas.renderMode = RenderMode.WorldSpace;

    _cameraFeedImageView.Width     = Mathf.RoundToInt( Height * cameraView.Camera.AspectRatio );
    _cameraFeedImageView.Height    = Height;
    _cameraFeedImageView.FrameRate = FrameRate;
    _cameraFeedImageView.Quality   = Quality;
    _cameraFeedImageView.Flip180Button.gameObject.SetActive( false );
    CameraFeedImage.gameObject.SetActive( true );
    Grid.SetActive( false );
    cameraView.Gizmo.SetActive( false );
    // Only this camera's view points at the shared feed image; all others are cleared.
    foreach ( var cameraView_ in CameraViewByCameraId.Values ) {
      cameraView_.ViewportFeedView = cameraView == cameraView_ ? _cameraFeedImageView : null;
    }

    _cameraFeedImageView.StartStreaming( cameraView );
    var viewportZoom = Viewport.GetComponent<ZoomTest>();
    viewportZoom.enabled = true;
    viewportZoom.Interactable = true;

    // Viewport zoom works only while the viewport camera sits on the gizmo's pose; a right
    // double-click without modifiers flies back there.
    while ( IsStreamingCameraFeed( cameraView ) ) {
      viewportZoom.enabled = IsSameTransform( ViewportCamera.transform, cameraView.Gizmo.transform );

      viewportZoom.Interactable = ViewportCamera.ZoomEnabled;

      if ( InputEx.GetMouseDoubleUp( 1 ) && !InputEx.GetModifierKeys() ) {
        AnimateTo( cameraView );
        viewportZoom.enabled = true;
        viewportZoom.Interactable = ViewportCamera.ZoomEnabled;
      }
      
      yield return null;
    }

    // Each object below is tested first, as Unity's null test also treats destroyed objects as
    // missing.
    viewportZoom.enabled = false;

    if ( _cameraFeedImageView && _cameraFeedImageView.IsStreaming ) {
      _cameraFeedImageView.StopStreaming();
    }

    if ( canvas ) {
      canvas.renderMode = RenderMode.ScreenSpaceCamera;
    }

    if ( CameraFeedImage ) {
      CameraFeedImage.gameObject.SetActive( false );
    }

    if ( Grid ) {
      Grid.SetActive( true );
    }

    if ( cameraView?.Gizmo ) {
      cameraView.Gizmo.SetActive( true );
    }

    if ( cameraView != null ) {
      cameraView.ViewportFeedView = null;
    }

    // Restoring FOV and up direction waits until the viewport camera is active again, or gone.
    yield return new WaitUntil( () => !ViewportCamera || ViewportCamera.gameObject.activeInHierarchy );
    if ( ViewportCamera ) {
      ViewportCamera.AnimateFOV( _orgFOV );
      ViewportCamera.AnimateUp();
    }

    ViewportCameraView = null;
  }

  /// <summary>
  /// Flies the viewport camera to the gizmo and animates its field of view; returns quietly when
  /// the viewport or its camera is inactive.
  /// </summary>
  private void AnimateTo(CameraView cameraView ) {
    if ( !ViewportCamera || !Viewport ) {
      this.LogWarning( "Viewport or/and Viewport camera are null." );
      return;
    }

    if ( Viewport.gameObject.activeInHierarchy == false || ViewportCamera.gameObject.activeInHierarchy == false ) {
      return;
    }

    ViewportCamera.AnimateTo( cameraView.Gizmo.transform );

    var fov = cameraView.Camera.VerticalFOV;
    // When the viewport is narrower than the camera image, e.g. 4:3 (1.33) against 16:9 (1.78),
    // the vertical FOV is recomputed for the viewport's aspect instead of using the camera's own.
    if ( ViewportCamera.Camera.aspect < cameraView.Camera.AspectRatio ) {
      fov = cameraView.Camera.CalculateVerticalFOV( ViewportCamera.Camera.aspect );
    }

    ViewportCamera.AnimateFOV( fov );
  }

  /// <summary>
  /// Points the shared feed at the chosen camera at once, then restarts the look-through coroutine
  /// for it.
  /// </summary>
  private void OnShowViewportFeed( CameraView cameraView ) {
    foreach ( var cameraView_ in CameraViewByCameraId.Values ) {
      cameraView_.ViewportFeedView = cameraView == cameraView_ ? _cameraFeedImageView : null;
    }

    if ( _startViewportFeedCoroutine != null ) {
      StopCoroutine( _startViewportFeedCoroutine );
    }

    StartCoroutine( _startViewportFeedCoroutine = StartViewportFeedCoroutine( cameraView ) );
  }

  /// <summary>
  /// Runs every frame. Counts feeds that stream and are not paused, splits the pools evenly,
  /// clamps, then lowers the frame rate of any feed over the pixel budget.
  /// </summary>
  private void BalanceStreamingFrameRate() {
    var streamingCameras = _cameraViewByGizmo.Values.Where( v => v.FeedView   && v.FeedView.IsStreaming && !v.FeedView.IsPaused ).ToArray();
    if ( streamingCameras.Length == 0 ) {
      return;
    }

    // Example with 5 feeds: 270/5 = 54 fps and 260/5 = 52 quality; with 30 feeds, 9 rises to the
    // minimum 10 and 8.7 to 30.
    float frameRate = Mathf.Clamp( ( float )FrameRatePool / streamingCameras.Length, FrameRateRange.start, FrameRateRange.end );
    float quality   = Mathf.Clamp( ( float )QualityPool / streamingCameras.Length,   QualityRange.start,   QualityRange.end );

    foreach ( var camera in streamingCameras ) {
      camera.FeedView.FrameRate = Mathf.RoundToInt( frameRate );
      camera.FeedView.Quality   = Mathf.RoundToInt( quality );

      int   pixels      = camera.FeedView.Width * camera.FeedView.Height;
      // Example: a 1920 × 1080 feed at 54 fps needs 111,974,400 pixels per second, over the cap,
      // so its rate becomes 62,914,560 / 2,073,600 = 30 by integer division.
      if ( pixels * camera.FeedView.FrameRate > MaxPixelsPerSecond ) {
        camera.FeedView.FrameRate = MaxPixelsPerSecond / pixels;
      }
    }
  }

  /// <summary>
  /// Looks through a camera by Id; only cameras from the latest successful poll are found.
  /// </summary>
  public void LookThrough( string cameraId ) {
    if ( CameraViewByCameraId.TryGetValue( cameraId, out CameraView cameraView ) ) {
      OnShowViewportFeed( cameraView );
    }
    else {
      this.LogError( $"Could not find camera id: {cameraId}" );
    }
  }

  /// <summary>
  /// Resets every gizmo to its recording-state color and clears hover, then highlights the gizmo
  /// under the mouse, if any.
  /// </summary>
  private void HandleGizmoMouseHover() {
    // handle highlight
    foreach ( var cameraView in _cameraViewByGizmo.Values ) {
      if ( cameraView.IsVideoRecordingEnabled == true ) {
        // Included cameras show the included color only while recording is on.
        cameraView.GizmoColor = RecordingIndicator.IsOn == false ? GizmoNormalColor : GizmoVideoRecordingIncludedColor;
      }
      else {
        cameraView.GizmoColor = GizmoVideoRecordingExcludedColor;
      }

      cameraView.IsMouseHover = false;
    }

    if ( OBDALIO.MocapStudio.Extension.Raycast( Viewport, ViewportCamera.Camera, out var hit ) ) {
      // A hit counts if the collider is the gizmo root or a direct child of it.
      if ( _cameraViewByGizmo.TryGetValue( hit.collider.gameObject, out var cameraView ) ||
           hit.collider.transform.parent && _cameraViewByGizmo.TryGetValue( hit.collider.transform.parent.gameObject, out cameraView ) ) {
        cameraView.GizmoColor   = GizmoHighlightColor;
        cameraView.IsMouseHover = true;
      }
    }
  }

  /// <summary>
  /// Shift+1..9 (top row or keypad) looks through the first nine cameras sorted by Id;
  /// Shift+PageUp/PageDown cycles through all of them.
  /// </summary>
  private void HandleShortcuts() {
    // camera shortcuts
    if ( InputEx.GetShiftKeys() ) {
      var cameraViews = _cameraViewByGizmo.Values.OrderBy( c => c.Camera.Id ).ToArray();
      for ( int i = 0; i < Mathf.Min( cameraViews.Length, 9 ); i++ ) {
        if ( Input.GetKeyDown( KeyCode.Alpha1 + i ) || Input.GetKeyDown( KeyCode.Keypad1 + i ) ) {
          OnShowViewportFeed( cameraViews[i] );
          break;
        }
      }

      if ( Input.GetKeyDown( KeyCode.PageUp ) ) {
        // Adding the length before the modulo keeps the index non-negative: from -1, PageUp gives
        // 0, and with 5 cameras PageDown gives 3. Update's empty check keeps the length above zero
        // here.
        _cameraIndex = ( _cameraIndex + 1 + cameraViews.Length ) % cameraViews.Length;
        OnShowViewportFeed( cameraViews[_cameraIndex] );
      }
      else if ( Input.GetKeyDown( KeyCode.PageDown ) ) {
        _cameraIndex = ( _cameraIndex - 1 + cameraViews.Length ) % cameraViews.Length;
        OnShowViewportFeed( cameraViews[_cameraIndex] );
      }
    }
  }

  /// <summary>
  /// Cancels polling and pending camera calls, then stops the viewport stream.
  /// </summary>
  private void OnDestroy() {
    _updateCTS?.Cancel();
    if ( _cameraFeedImageView && _cameraFeedImageView.IsStreaming ) {
      _cameraFeedImageView.StopStreaming();
    }
  }

  private void Start() {
    // If a required field is unassigned nothing is set up, and Update returns early because no
    // views are ever created.
    if ( this.AreAllFieldsAssigned() == false ) {
      return;
    }

    _gizmosParent = new GameObject( "CameraGizmos" );
    _gizmosParent.transform.SetParent( transform );

    _defaultCameraProvider = new CVSCameraProvider();

    // The shared viewport feed starts hidden; the viewport camera's starting FOV is kept so each
    // look-through can restore it.
    CameraFeedImage.gameObject.SetActive( false );
    _cameraFeedImageView = CameraFeedImage.EnsureComponent<CameraFeedImageView>();
    var viewportCamera = ViewportCamera.GetComponent<Camera>();
    _orgFOV        = viewportCamera.fieldOfView;
    _orgPrincipalPoint.x = viewportCamera.projectionMatrix[0, 2];

    // Clears the panels so only indicators and feeds created at run time appear.
    CameraIndicatorsPanel.transform.DestroyChildren();
    CameraFeedPanel.transform.DestroyChildren();

    StartCoroutine( UpdateCameraVisCoroutine() );

    BlurFullScreenImage.EnsureComponent<PointerClickHandler>().OnAnyClick += ( sender, e ) => {
      ExitFullScreen();
    };

    // The toggle applies to the viewport feed and every open panel feed; new panel feeds take the
    // current state when created.
    UndistortToggleButton.OnToggled.AddListener( () => {
      _cameraFeedImageView.EnableUndistort = UndistortToggleButton.IsOn;
      foreach ( var cameraView in _cameraViewByGizmo.Values ) {
        if ( cameraView.FeedView ) {
          cameraView.FeedView.EnableUndistort = UndistortToggleButton.IsOn;
        }
      }
    } );

    // Opens every closed feed, then turns every indicator on.
    ShowAllButton.onClick.AddListener( () => {
      foreach ( var cameraView in _cameraViewByGizmo.Values ) {
        if ( !cameraView.FeedView ) {
          OnToggleStream( cameraView );
        }
      }

      foreach ( var cameraView in _cameraViewByGizmo.Values ) {
        cameraView.Indicator.IsOn = true;
      }
    } );
    HideAllButton.onClick.AddListener( () => {
      foreach ( var cameraView in _cameraViewByGizmo.Values ) {
        if ( cameraView.FeedView ) {
          OnToggleStream( cameraView );
        }
      }

      foreach ( var cameraView in _cameraViewByGizmo.Values ) {
        cameraView.Indicator.IsOn = false;
      }
    } );
    // Indicators are set to the state each feed is about to reach, then every camera's feed is
    // toggled.
    InverseButton.onClick.AddListener( () => {
      foreach ( var cameraView in _cameraViewByGizmo.Values ) {
        cameraView.Indicator.IsOn = !cameraView.FeedView;
      }

      foreach ( var cameraView in _cameraViewByGizmo.Values ) {
        OnToggleStream( cameraView );
      }
    } );

    CameraSettingsPanelToggle.IsOn = false;
    CameraSettingsPanelToggle.GetComponent<Button>().interactable = false;
    
    InitCameraSettingSliders();

    // The material's starting tint becomes the blur-out target color.
    _blurTintColor = BlurFullScreenImage.material.GetColor( "_TintColor" );
  }

  /// <summary>
  /// Fits the full-screen target inside 95% of its parent while keeping the feed's aspect. Example:
  /// parent 1000 × 600, aspect 16/9: height 570 would need width 1013 &gt; 950, so height becomes
  /// 950 / 1.78 ≈ 534 and width stays 950.
  /// </summary>
  private void UpdateFullScreenTarget() {
    float scale                   = 0.95f;
    var   size                    = FullScreenImage.parent.GetComponent<RectTransform>().rect;
    float aspectRatio               = _fullScreenCameraFeedImageView.Camera.AspectRatio;
    float height                  = size.height * scale, width = size.width * scale;
    if ( height * aspectRatio > width ) {
      height = width / aspectRatio;
    }
    else {
      width = height * aspectRatio;
    }

    FullScreenImage.sizeDelta = new Vector2( width, height );
  }

  /// <summary>
  /// Runs every frame and only shows or hides indicators; gizmos and feeds are left alone. Blank
  /// text shows all.
  /// </summary>
  private void UpdateSearchFilter() {
    string filterText = SearchBarInput.text;
    bool isEmpty = string.IsNullOrWhiteSpace( filterText );
    bool hasWildcard = !isEmpty && ( filterText.IndexOf( '*' ) >= 0 || filterText.IndexOf( '?' ) >= 0 );

    if ( isEmpty ) {
      foreach ( var cv in _cameraViewByGizmo.Values ) {
        cv.Indicator.SetGameObjectActive( true );
      }
      return;
    }

    // Without * or ?, the text matches anywhere in the Id, ignoring case.
    if ( !hasWildcard ) {
      foreach ( var cv in _cameraViewByGizmo.Values ) {
        string id = cv.Camera?.Id ?? string.Empty;
        bool match = id.IndexOf( filterText, StringComparison.OrdinalIgnoreCase ) >= 0;
        cv.Indicator.SetGameObjectActive( match );
      }
    } else {
      // Regex.Escape turns * and ? into \* and \?, which become .* and ., anchored to the whole
      // Id; e.g. "cam*1" becomes ^cam.*1$, matching "cam01" but not "cam10".
      string pattern = "^" + System.Text.RegularExpressions.Regex.Escape( filterText ).Replace( "\\*", ".*" ).Replace( "\\?", "." ) + "$";
      var regex = new Regex( pattern, RegexOptions.IgnoreCase );
      foreach ( var cv in _cameraViewByGizmo.Values ) {
        string id = cv.Camera?.Id ?? string.Empty;
        cv.Indicator.SetGameObjectActive( regex.IsMatch( id ) );
      }
    }
  }
  
  /// <summary>
  /// Nothing runs until the first poll creates a view. Hover runs before the double-click check
  /// because that check reads the IsMouseHover flags it sets.
  /// </summary>
  private void Update() {
    if ( _cameraViewByGizmo.Count == 0 ) {
      return;
    }

    HandleGizmoMouseHover();

    HandleShortcuts();

    // A left double-click without modifiers looks through the hovered camera.
    if ( InputEx.GetMouseDoubleUp( 0 ) && !InputEx.GetModifierKeys() ) {
      var cameraView = _cameraViewByGizmo.Values.FirstOrDefault( i => i.IsMouseHover );
      if ( cameraView != null ) {
        OnShowViewportFeed( cameraView );
      }
    }

    BalanceStreamingFrameRate();
    foreach ( var cameraView in _cameraViewByGizmo.Values ) {
      // The camera looked through keeps its gizmo hidden while its feed fills the viewport.
      var isLookedThrough = cameraView == ViewportCameraView && CameraFeedImage.gameObject.activeSelf;
      cameraView.SetGizmoVisibility( ShowCameraGizmos && !isLookedThrough );
    }

    // Resized each frame so the full-screen feed follows changes in its parent's size.
    if ( _fullScreenCameraFeedImageView ) {
      UpdateFullScreenTarget();
    }

    // Escape exits full screen on key-up; its key-down also ends a look-through through
    // IsStreamingCameraFeed.
    if ( Input.GetKeyUp( KeyCode.Escape ) ) {
      ExitFullScreen();
    }

    UpdateSearchFilter();
  }
}
