/*
 * Hides the renderers of every camera gizmo while enabled and shows them again when disabled. It
 * works through the camera visualization controller found in the scene.
 */
using OBDALIO.Unity.SDK;
using UnityEngine;

public class ToggleShowCameras : MonoBehaviour
{
    private void SetShowCameras(bool visible)
    {
        var controller = FindObjectOfType<CameraVisulizationContorller>();
        if (controller)
        {
            foreach (var cameraView in controller.CameraViewByGizmo.Values)
            {
                // By default this includes the gizmo's own renderer and skips inactive children.
                foreach (var renderer in cameraView.Gizmo.GetComponentsInChildren<Renderer>())
                {
                    renderer.enabled = visible;
                }
            }
        }
        else
        {
            this.LogWarning("CameraVisulizationContorller could not be found.");
        }
    }

    private void OnEnable() => SetShowCameras(false);
    private void OnDisable() => SetShowCameras(true);
}
