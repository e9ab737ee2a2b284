/*
 * Measures the distance from this object to its first child and names its second child, placed at
 * the midpoint, after that distance. Both children are created when missing; Update does the
 * measuring, and gizmos draw the connecting line.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MeasurementTool : MonoBehaviour
{
    public bool ShowLine = true;
    public Color LineColor = Color.white;
    
    public bool ShowText = true;
    public Color TextColor = Color.white;
    
    Transform EnsureTo()
    {
        // Children are matched by order, so reordering them in the hierarchy swaps the end point
        // and the label.
        if (transform.childCount >= 1) return transform.GetChild(0);

        var to = new GameObject("To");
        to.transform.SetParent(transform, false);
        return to.transform;
    }
    
    Transform EnsureLabel()
    {
        if (transform.childCount >= 2) return transform.GetChild(1);

        var label = new GameObject("Label");
        label.transform.SetParent(transform, false);
        return label.transform;
    }

    void Update()
    {
        var from = transform;
        var to = EnsureTo();
        var label = EnsureLabel();
        
        var vector = to.position - from.position;
        var length = vector.magnitude;
        label.position = from.position + 0.5f * vector;
        
        // Above 1 shows meters with two decimals, so 2.345 gives 2.35m. Up to and including 1
        // shows whole centimeters, so 0.4567 gives 46cm.
        if (length > 1) label.name = $"{length:N2}m";
        else label.name = $"{length * 100:N0}cm";
    }

    void OnDrawGizmos()
    {
        if (ShowLine)
        {
            Gizmos.color = LineColor;
            Gizmos.DrawLine(transform.position, EnsureTo().position);
        }
    }
}
