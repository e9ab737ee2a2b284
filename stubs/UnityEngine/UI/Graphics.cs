// Stand-in for the Unity engine (UnityEngine.UI): graphics and layout components as plain state, nothing is drawn; horizontal and vertical layout groups size their children by flexible sizes; only the members the project calls.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        private static Material _defaultGraphicMaterial;
        [SerializeField] private Material m_Material;

        public static Material defaultGraphicMaterial => _defaultGraphicMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        // Without an own material the shared default one is returned, as in the engine.
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultGraphicMaterial;
            set => m_Material = value;
        }
    }

    public abstract partial class MaskableGraphic : Graphic { }

    public partial class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; } = FontStyle.Normal;

        // No font is rasterised: the width is estimated as half the font size per character of
        // the longest line.
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in (text ?? string.Empty).Split('\n'))
                {
                    longest = Math.Max(longest, line.Length);
                }
                return longest * fontSize * 0.5f;
            }
        }
    }

    public partial class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public partial class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class LayoutElement : UIBehaviour
    {
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        // The plain pass of the engine's layout rebuild, which the player loop runs after LateUpdate: the active
        // children with a LayoutElement share the group's width (or height) by their flexible sizes, side by side
        // from the left (or down from the top); other children keep the positions and sizes they were given.
        internal void SetLayout()
        {
            int axis = this is VerticalLayoutGroup ? 1 : 0;
            float sum = 0f, start = 0f;
            foreach (Transform child in transform)
            {
                sum += Flexible(child, axis) ?? 0f;
            }
            foreach (Transform child in transform)
            {
                if (child is RectTransform rect && Flexible(child, axis) is float flexible)
                {
                    float share = sum > 0f ? flexible / sum : 0f;
                    Vector2 min = rect.anchorMin, max = rect.anchorMax, size = rect.sizeDelta, position = rect.anchoredPosition;
                    min[axis] = axis == 0 ? start : 1f - start - share;
                    max[axis] = min[axis] + share;
                    size[axis] = position[axis] = 0f;
                    rect.anchorMin = min;
                    rect.anchorMax = max;
                    rect.sizeDelta = size;
                    rect.anchoredPosition = position;
                    start += share;
                }
            }
        }

        static float? Flexible(Transform child, int axis)
        {
            var element = child.GetComponent<LayoutElement>();
            return child.gameObject.activeSelf && element != null ? Mathf.Max(0f, axis == 0 ? element.flexibleWidth : element.flexibleHeight) : null;
        }
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public partial class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; } = Vector2.zero;
        public Constraint constraint { get; set; } = Constraint.Flexible;
        public int constraintCount { get; set; } = 2;

        // Layout is not computed: children keep the positions and sizes they were given.
        public void SetLayoutHorizontal() { }
        public void SetLayoutVertical() { }
    }

    public static partial class LayoutRebuilder
    {
        // Groups lay their children out each frame (the player loop's pass), so nothing is rebuilt out of turn.
        public static void MarkLayoutForRebuild(RectTransform rect) { }
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
