// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI that draws nothing; only the members the project calls.
namespace UnityEngine
{
    public static partial class GUI
    {
        // True when the left mouse button was released inside the rect this frame (GUI space: y from the top of the screen).
        public static bool Button(Rect position, string text)
        {
            var mouse = Input.mousePosition;
            return Input.GetMouseButtonUp(0) && position.Contains(new Vector2(mouse.x, Screen.height - mouse.y));
        }
    }

    public static partial class GUILayout
    {
        public static void Label(string text)
        {
        }
    }
}
