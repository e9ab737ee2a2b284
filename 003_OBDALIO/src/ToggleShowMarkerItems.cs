/*
 * Shows marker items while enabled and hides them when disabled. It then refreshes the property
 * grid so the view matches.
 */
using OBDALIO.PropertyGrid;
using OBDALIO.Unity.SDK;
using UnityEngine;

public class ToggleShowMarkerItems : MonoBehaviour
{
    private void OnEnable()
    {
        ObjectDetectionConsumer.Instance.ShowMarkerItems = true;
        FindAnyObjectByType<PropertyGrid>().ModelToView();
    }

    private void OnDisable()
    {
        ObjectDetectionConsumer.Instance.ShowMarkerItems = false;
        FindAnyObjectByType<PropertyGrid>().ModelToView();
    }
}
