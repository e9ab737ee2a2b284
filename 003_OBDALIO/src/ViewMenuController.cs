/*
 * Links the Bounds indicator to the skeleton consumer: each toggle copies the indicator's state
 * into ShowBounds and refreshes that property in PropertyGrid.
 */
using OBDALIO.PropertyGrid;
using OBDALIO.Unity.SDK;
using UnityEngine;

public class ViewMenuController : MonoBehaviour
{
    public ServiceIndicator Bounds;
    public ServiceIndicator Grid;
    public PropertyGrid PropertyGrid;

    public void Start()
    {
        Bounds.OnToggled.AddListener(ToggleBoundsVisibility);
    }

    public void ToggleBoundsVisibility()
    {
        Singleton<SkeletonConsumer>.Instance.ShowBounds = Bounds.IsOn;
        // Refreshes only this property, so the grid shows the value just set.
        PropertyGrid.ModelToView(Singleton<SkeletonConsumer>.Instance, nameof(Singleton<SkeletonConsumer>.Instance.ShowBounds));
    }
}
