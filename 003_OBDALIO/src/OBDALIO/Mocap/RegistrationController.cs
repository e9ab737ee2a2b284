/*
 * Shows the number of registered camera-feed cameras, remote mobile devices and remote XR devices
 * in UI texts, and offers a button that toggles XR headset tracking. OnEnable subscribes to the
 * ServiceManager start event, and runs the start handler at once if a server already exists. The
 * start handler moves the subscription over to registration changes. Each registration change is
 * deferred to the Unity update loop, where it replaces any running refresh loop with a new one
 * that re-reads the counts every 0.3 seconds, 100 times. OnDisable removes whichever subscription
 * is currently active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OBDALIO.GRPC.CVS;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Tracker;
using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.Mocap
{
    public class RegistrationController : MonoBehaviour
    {
        #pragma warning disable CS0649
        ServiceContainer _service;
        public Text CvsCameraCounter;
        public Text MobileCounter;
        public Text XRCounter;
        public Button ToggleXRHeadsetTracking;

        void OnServiceManagerStarted(object sender, EventArgs e)
        {
            // Detaches from the start event on both paths, whether the event fired or OnEnable
            // made the call directly, so the handler runs once per enable.
            Singleton<ServiceManager>.Instance.OnStarted -= OnServiceManagerStarted;
            _service = ServiceManager.Server;
            _service.OnRegistrationChanged += OnRegistrationChanged;
            RefreshCounters();
        }

        /// <summary>
        /// All four UI references must be set. If one is missing, OnEnable and OnDisable both do
        /// nothing, which keeps their subscriptions balanced.
        /// </summary>
        bool IsValid()
        {
            return this.AreFieldsAssigned(nameof(CvsCameraCounter),
                                          nameof(MobileCounter),
                                          nameof(XRCounter),
                                          nameof(ToggleXRHeadsetTracking));
        }

        void OnEnable()
        {
            if (!IsValid()) return;

            Singleton<ServiceManager>.Instance.OnStarted += OnServiceManagerStarted;
            _service = ServiceManager.Server;
            ToggleXRHeadsetTracking.onClick.AddListener(ToggleXRHeadsetTrackerEnabled);

            // When a server is already available, the handler runs now instead of waiting for the
            // start event.
            if (_service != null)
            {
                OnServiceManagerStarted(Singleton<ServiceManager>.Instance, EventArgs.Empty);
            }
        }

        void OnDisable()
        {
            if (!IsValid()) return;

            ToggleXRHeadsetTracking.onClick.RemoveListener(ToggleXRHeadsetTrackerEnabled);

            // A non-null _service means the start handler ran and the subscription moved to
            // OnRegistrationChanged. Otherwise the start subscription is still pending.
            if (_service != null)
            {
                _service.OnRegistrationChanged -= OnRegistrationChanged;
            }
            else
            {
                Singleton<ServiceManager>.Instance.OnStarted -= OnServiceManagerStarted;
            }
        }

        void ToggleXRHeadsetTrackerEnabled()
        {
            if (!Singleton<XRHeadsetTracker>.Instance)
            {
                Debug.LogError(GetType().Name + " - Cannot toggle XR Headeset tracking, because XRHeadsetTracker is not present in the scene.");
            }
            else
            {
                Singleton<XRHeadsetTracker>.Instance.enabled = !Singleton<XRHeadsetTracker>.Instance.enabled;
            }
        }

        void OnRegistrationChanged(object sender, EventArgs e)
        {
            // Runs the restart inside the Unity update loop, where coroutines and UI text are
            // used. Stopping all coroutines first means a new change restarts the refresh loop
            // rather than running a second one.
            UnityThread.InvokeOnUpdate(() =>
            {
                StopAllCoroutines();
                StartCoroutine("RefreshCountersAsync");
            });
        }

        IEnumerator RefreshCountersAsync()
        {
            // 100 passes with 0.3 s pauses, plus the time each refresh takes, so polling lasts at
            // least 30 seconds after the latest registration change.
            for (int n = 0; n < 100; n++)
            {
                Task refreshTask = RefreshCounters();
                // Waits for the async refresh to finish before pausing, so passes never overlap.
                yield return new WaitUntil(() => refreshTask.IsCompleted);
                yield return new WaitForSeconds(.3f);
            }
        }

        /// <summary>Refreshes the counter labels of the registered devices and returns when they are all refreshed.</summary>
        async Task RefreshCounters()
        {
            // Before a server exists there is nothing to count, and the labels keep their previous
            // text.
            if (_service == null) return; // early out if we are not connected

            if (CvsCameraCounter)
            {
                List<CvsCameraInfo> allCams = new List<CvsCameraInfo>();
                // Queries the camera-feed clients one after another and writes the label once,
                // after every client has answered.
                foreach (CameraFeedClient client in _service.CameraFeedClients)
                {
                    allCams.AddRange(await client.TryGetRealCameraInfosAsync());
                }
                CvsCameraCounter.text = allCams.Count.ToString();
            }

            if (MobileCounter)
            {
                // The local device is excluded here and in the XR count below, so only remote
                // devices are counted.
                MobileCounter.text = _service.Devices.Count(d => !d.IsLocalDevice && d.IsMobileDevice).ToString();
            }

            if (XRCounter)
            {
                XRCounter.text = _service.Devices.Count(d => !d.IsLocalDevice && d.IsXRDevice).ToString();
            }
        }
    }
}
