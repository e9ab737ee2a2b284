// Host side of the Unity engine stand-in, not the engine's API: the start program, the player loop and tests set devices through it.
namespace UnityEngine
{
    public static class MediaHost
    {
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && Input.Held.Add(key))
            {
                Input.Down.Add(key);
            }
            else if (!pressed && Input.Held.Remove(key))
            {
                Input.Up.Add(key);
            }
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (Input.ButtonHeld[button] == pressed)
            {
                return;
            }
            Input.ButtonHeld[button] = pressed;
            (pressed ? Input.ButtonDown : Input.ButtonUp)[button] = true;
        }

        // Moving the mouse also adds the move to the "Mouse X" and "Mouse Y" axes (pixels times the default sensitivity 0.1).
        public static void SetMousePosition(Vector3 position)
        {
            var delta = position - Input.mousePosition;
            Input.mousePosition = position;
            Input.Axes["Mouse X"] = Input.GetAxis("Mouse X") + delta.x * 0.1f;
            Input.Axes["Mouse Y"] = Input.GetAxis("Mouse Y") + delta.y * 0.1f;
        }

        // Axes named "Mouse ..." are per-frame deltas and go back to 0 at EndFrame; others hold their value.
        public static void SetAxis(string axisName, float value) => Input.Axes[axisName] = value;

        public static void SetScreenSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        // What a video url holds, as VideoPlayer.Prepare reports it (the stand-in decodes nothing).
        public static void SetVideoInfo(string url, uint width, uint height, float frameRate, ulong frameCount) =>
            Video.VideoPlayer.ClipInfo[url] = (width, height, frameRate, frameCount);

        public static Texture2D CursorTexture => Cursor.Texture;

        // Called by the player loop once at the end of every frame: key/button Down and Up last one frame,
        // mouse axes are reset, and playing videos advance by the frame's time.
        public static void EndFrame(float deltaTime)
        {
            Input.Down.Clear();
            Input.Up.Clear();
            System.Array.Clear(Input.ButtonDown);
            System.Array.Clear(Input.ButtonUp);
            foreach (var name in new System.Collections.Generic.List<string>(Input.Axes.Keys))
            {
                if (name.StartsWith("Mouse"))
                {
                    Input.Axes[name] = 0f;
                }
            }
            Video.VideoPlayer.AdvanceAll(deltaTime);
        }
    }
}
