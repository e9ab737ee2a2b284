// Stand-in for the Unity engine (UnityEngine.UI): selectable settings records and enums that the save-load surrogates store, only what 002_Meta uses.
namespace UnityEngine.UI
{
    public partial struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;
    }

    public partial struct Navigation
    {
    }

    public partial struct SpriteState
    {
    }

    public partial class AnimationTriggers
    {
    }

    public partial class Selectable
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3,
        }
    }

    public partial class GraphicRaycaster
    {
        public enum BlockingObjects
        {
            None = 0,
            TwoD = 1,
            ThreeD = 2,
            All = 3,
        }
    }
}
