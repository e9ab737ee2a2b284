/*
 * Shows the skeleton while enabled and hides it when disabled. The property grid is refreshed
 * afterwards to reflect the change.
 */
using OBDALIO.PropertyGrid;
using OBDALIO.Unity.SDK;
using UnityEngine;

public class ToggleShowSkeletonGizmo : MonoBehaviour
{
    private void OnEnable()
    {
        SkeletonConsumer.Instance.ShowSkeleton = true;
        FindAnyObjectByType<PropertyGrid>().ModelToView();
    }

    private void OnDisable()
    {
        SkeletonConsumer.Instance.ShowSkeleton = false;
        FindAnyObjectByType<PropertyGrid>().ModelToView();

    }
}
