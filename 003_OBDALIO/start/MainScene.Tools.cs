using System.Linq;
using UnityEngine;

// The tools: the floor grid (shown in the property grid), the ruler, the frame-rate setting and the time-scale label.
public static partial class MainScene
{
    static partial void BuildTools()
    {
        var floor = new GameObject("Floor Grid");
        floor.AddComponent<MeshFilter>();
        floor.AddComponent<MeshRenderer>().sharedMaterials = new[]
        {
            new Material(Shader.Find("Unlit/Color")) { name = "Grid Lines" },
            new Material(Shader.Find("Unlit/Color")) { name = "Grid Axes" },
        };
        var grid = floor.AddComponent<LineGrid>();
        grid.BaseColor = new Color(89 / 255f, 89 / 255f, 89 / 255f);
        grid.HighlightColor = Color.white;
        PropertyGrid.Components = PropertyGrid.Components.Append(grid).ToArray();

        // A one-metre ruler from the origin along x.
        var ruler = new GameObject("Ruler");
        ruler.AddComponent<MeasurementTool>();
        var to = new GameObject("To").transform;
        to.SetParent(ruler.transform, false);
        to.localPosition = Vector3.right;

        new GameObject("Frame Rate").AddComponent<FrameRateController>();
        Ui<TMPro.TextMeshProUGUI>("Time Scale", Canvas.transform).gameObject.AddComponent<AdjustTimeScale>();
    }
}
