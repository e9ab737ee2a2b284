// Stand-in for the Unity engine (UnityEngine.UIElements): the one enum the project uses.
namespace UnityEngine.UIElements
{
    public enum ScrollViewMode
    {
        Vertical = 0,
        Horizontal = 1,
        VerticalAndHorizontal = 2
    }
}
