/*
 * Keeps one progress view per registered camera-feed service component and uses each view's client
 * to start or cancel camera parameter auto tune. OnEnable clears old views and starts a coroutine
 * that waits for the service server, subscribes to registration changes and builds the view
 * dictionary. Each later registration change re-syncs the dictionary on the Unity thread, adding
 * views for new components and destroying views for components that went away. Button
 * interactivity follows whether any view reports Tuning mode, and every request shares _cts, which
 * is cancelled on disable.
 */
using OBDALIO;
using OBDALIO.GRPC.CVS;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using Grpc.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class AutoTuneCameraController : MonoBehaviour
{
    /// <summary>
    /// Builds a fresh parameter set with every adjustment flag turned on, so each request gets its
    /// own instance.
    /// </summary>
    private AutoTuneParameters GetAutoTuneParameters()
    {
        return new AutoTuneParameters
        {
            EnableGain = true,
            EnableGamma = true,
            EnableContrast = true,
            EnableSaturation = true,
            EnableGainR = true,
            EnableGainG = true,
            EnableGainB = true,
        };
    }

    private void StartSelectedAutoTune()
    {
        var sceneController = FindAnyObjectByType<CameraVisulizationContorller>();

        if (!sceneController)
        {
            this.LogError("Could not find CameraVisulizationContorller.");
            return;
        }

        // Only CVSCamera instances among the visualized cameras are tuned; other camera types are
        // dropped here.
        var cameras = sceneController.CameraViewByCameraId.Values.Where(c => c.Camera is CVSCamera).Select(c => c.Camera as CVSCamera).ToArray();

        // Groups cameras by the unique id of their service component so each service gets one
        // request listing only its own cameras. For example, cameras A and B on component X and C
        // on Y give two requests: X with [A, B] and Y with [C].
        var groupedById = new Dictionary<string, List<CVSCamera>>();
        foreach (var camera in cameras)
        {
            var id = camera.ComponentDescriptor.GetUniqueId();
            if (!groupedById.TryGetValue(id, out var group))
            {
                groupedById.Add(id, group = new List<CVSCamera> { camera });
            }
            else
            {
                group.Add(camera);
            }
        }

        foreach (var kv in groupedById)
        {
            var componentId = kv.Key;
            // A group whose component has no progress view yet is logged and skipped, while the
            // other groups are still sent.
            if (!_viewByComponentUniqueId.TryGetValue(componentId, out var view))
            {
                this.LogError($"Cannot find view for id: {componentId}");
                continue;
            }
            // ApplyToAllCameras is false, so the service is limited to the ids added to CameraIds
            // below.
            var request = new StartAutoTuneRequest
            {
                ApplyToAllCameras = false,
                Parameters = GetAutoTuneParameters()
            };
            foreach (var camera in kv.Value)
            {
                request.CameraIds.Add(camera.Id);
            }
            // The call is not awaited, and a view whose Client is null is skipped without any
            // message.
            view.Client?.StartAutoTuneAsync(request, cancellationToken: _cts.Token);
        }
    }

    private void StartAllAutoTune()
    {
        this.Log("Starting camera parameters auto tune for all cameras...");

        foreach (var view in _viewByComponentUniqueId.Values)
        {
            // Here ApplyToAllCameras is true and CameraIds stays empty, so each service chooses
            // the cameras itself.
            var request = new StartAutoTuneRequest
            {
                ApplyToAllCameras = true,
                Parameters = GetAutoTuneParameters()
            };
            view.Client?.StartAutoTuneAsync(request, cancellationToken: _cts.Token);
        }

        this.Log("Camera parameters auto tune Start Command sent for all cameras...");
    }

    /// <summary>
    /// Start autotune for the visualized cameras.
    /// </summary>
    private void StartAutoTune()
    {
        // The Start button tunes only the cameras currently visualized, not every camera on every
        // service.
        StartSelectedAutoTune();
    }

    /// <summary>
    /// Cancel autotune for all camera.
    /// </summary>
    private void CancelAutoTune()
    {
        this.Log("Cancelling camera parameters auto tune...");
        foreach (var view in _viewByComponentUniqueId.Values)
        {
            // Cancel goes to every view, whatever its mode.
            view.Client?.CancelAutoTuneAsync(new OBDALIO.Core.Empty(), cancellationToken: _cts.Token);
        }
        this.Log("Camera parameters auto tune cancellation requests sent.");
    }

    /// <summary>
    /// Update buttons state.
    /// </summary>
    private void UpdateButtons()
    {
        // With no views, both buttons stay disabled. Otherwise Start is enabled only while no view
        // is Tuning, and Cancel is enabled as soon as any single view is Tuning.
        if (_viewByComponentUniqueId.Count > 0)
        {
            var isAllIdle = _viewByComponentUniqueId.Values.All(v => v.Mode != AutoTuneMode.Tuning);
            StartAutoTuneButton.interactable = isAllIdle;
            CancelAutoTuneButton.interactable = !isAllIdle;
        }
        else
        {
            StartAutoTuneButton.interactable = false;
            CancelAutoTuneButton.interactable = false;
        }
    }

    /// <summary>
    /// Update the status.
    /// </summary>
    private void UpdateStatus()
    {
        // Every known id starts as a removal candidate and is struck off when the server still
        // reports it, so the ids left over belong to components that disappeared.
        var removedServices = new HashSet<string>(_viewByComponentUniqueId.Keys);

        foreach (var serviceComponent in ServiceManager.FindComponentsByService("CameraFeedService"))
        {
            var id = serviceComponent.GetUniqueId();
            if (!_viewByComponentUniqueId.TryGetValue(id, out var view))
            {
                // A new component gets its own view under the container, and the view's mode
                // changes refresh the buttons.
                view = Instantiate(CameraAutoTuneProgressViewPrefab, AutoTuneProgressViewContainer);
                view.Init(serviceComponent);

                view.OnModeChanged += (object sender, EventArgs e) =>
                {
                    UpdateButtons();
                };

                _viewByComponentUniqueId.Add(id, view);
            }
            else
            {
                removedServices.Remove(id);
            }
        }

        foreach (var id in removedServices)
        {
            // The id comes from the dictionary's own keys, so the lookup finds a view.
            _viewByComponentUniqueId.TryGetValue(id, out var removedView);
            _viewByComponentUniqueId.Remove(id);
            Destroy(removedView.gameObject);
        }
        UpdateButtons();
    }

    /// <summary>
    /// Called when the network server regidtration has changed.
    /// </summary>
    private void OnServer_OnRegistrationChanged(object sender, EventArgs e)
    {
        // Registration events may arrive off the main thread, so the handler re-dispatches itself
        // and touches Unity objects only on the Unity thread.
        if (UnityThread.InvokeRequired)
        {
            UnityThread.Invoke(() =>
            {
                OnServer_OnRegistrationChanged(sender, e);
            });
            return;
        }

        UpdateStatus();
    }

    /// <summary>
    /// Called be the OnEnable life cycle fucntion which initializes everything.
    /// </summary>
    /// <returns>The coroutine handle</returns>
    private System.Collections.IEnumerator OnEnableCoroutine()
    {
        // If any serialized field is unassigned, nothing is subscribed and no token source is
        // created.
        if (!this.AreAllFieldsAssigned())
        {
            yield break;
        }

        // A new source is needed on each enable because OnDisable cancels the previous one.
        _cts = new CancellationTokenSource();

        // Polls once per frame until the server exists, then subscribes and does the first sync.
        yield return new WaitUntil(() => ServiceManager.Server != null);

        ServiceManager.Server.OnRegistrationChanged += OnServer_OnRegistrationChanged;

        UpdateStatus();
    }

    /// <summary>
    /// Called when the view is enabled and subscribes to server registration changes.
    /// </summary>
    private void OnEnable()
    {
        // Buttons stay disabled until the first UpdateStatus decides their state.
        StartAutoTuneButton.interactable = false;
        CancelAutoTuneButton.interactable = false;
        // Clears old views left in the container, and their entries, so that they are made anew.
        AutoTuneProgressViewContainer.DestroyChildren();
        _viewByComponentUniqueId.Clear();
        StartCoroutine(OnEnableCoroutine());
    }

    /// <summary>
    /// Called when the view is disabled and unsubscribes to server registration changes.
    /// </summary>
    private void OnDisable()
    {
        // Cancels outstanding start and cancel calls made with this token.
        _cts?.Cancel();
        if (ServiceManager.Server != null)
        {
            ServiceManager.Server.OnRegistrationChanged -= OnServer_OnRegistrationChanged;
        }
    }

    /// <summary>
    /// Called after awake and before the first frame.
    /// </summary>
    private void Start()
    {
        // Listeners are added once per component lifetime in Start, not in OnEnable, so
        // re-enabling does not stack duplicates.
        CancelAutoTuneButton.onClick.AddListener(CancelAutoTune);
        StartAutoTuneButton.onClick.AddListener(StartAutoTune);
    }

    private CancellationTokenSource _cts = new CancellationTokenSource();

    /// <summary>
    /// Keyed by component unique id; the same key links cameras to the view that carries their
    /// service's client.
    /// </summary>
    private readonly Dictionary<string, CameraAutoTuneProgressView> _viewByComponentUniqueId = new Dictionary<string, CameraAutoTuneProgressView>();

    public Button StartAutoTuneButton;
    public Button CancelAutoTuneButton;
    public RectTransform AutoTuneProgressViewContainer;
    public CameraAutoTuneProgressView CameraAutoTuneProgressViewPrefab;
}
