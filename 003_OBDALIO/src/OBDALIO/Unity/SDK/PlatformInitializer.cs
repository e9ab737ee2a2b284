/*
 * Maps platform types to camera adapter types when the component wakes. It also ties tracking loss
 * and recovery to disconnecting and reconnecting the shared ServiceManager.
 */
using OBDALIO.Core;
using OBDALIO.Unity.SDK.CameraAdapters;
using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    public class PlatformInitializer : MonoBehaviour
    {
        private void OnEnable()
        {
        }

        // Use this for initialization
        private void Awake()
        {
            // Seven platform types share two adapter types: the Android and iOS AR variants use
            // AndroidCameraAdapter, while debug, editor and desktop players use
            // DesktopCameraAdapter.
            CameraAdapterFactory.Register<AndroidCameraAdapter>(PlatformType.Android);
            CameraAdapterFactory.Register<AndroidCameraAdapter>(PlatformType.AndroidARCore);
            CameraAdapterFactory.Register<DesktopCameraAdapter>(PlatformType.AndroidDebug);
            CameraAdapterFactory.Register<DesktopCameraAdapter>(PlatformType.WindowsEditor);
            CameraAdapterFactory.Register<DesktopCameraAdapter>(PlatformType.WindowsPlayer);
            CameraAdapterFactory.Register<DesktopCameraAdapter>(PlatformType.MacOSPlayer);
            CameraAdapterFactory.Register<AndroidCameraAdapter>(PlatformType.iOSARKit);
        }

        private void OnTrackingLost()
        {
            Debug.Log("OnTrackingLost fired, diconnecting from server");

            // Calls Disconnect only when the singleton instance tests true, so a missing service
            // is skipped.
            if (Singleton<ServiceManager>.Instance)
            {
                Singleton<ServiceManager>.Instance.Disconnect();
            }
        }

        private void OnTrackingAcquired()
        {
            Debug.Log("OnTrackingAcquired fired, re-connecting from server");

            // The same presence check runs before the service is asked to reconnect.
            if (Singleton<ServiceManager>.Instance)
            {
                Singleton<ServiceManager>.Instance.Reconnect();
            }
        }

        // Update is called once per frame
        private void Update()
        {
        }
    }
}
