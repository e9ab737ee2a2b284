// Stand-in for TextMesh Pro (TMPro): text components as plain state, nothing is drawn; only the members the project calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Bold = 0x1,
        Italic = 0x2,
        Underline = 0x4,
        LowerCase = 0x8,
        UpperCase = 0x10,
        SmallCaps = 0x20,
        Strikethrough = 0x40,
        Superscript = 0x80,
        Subscript = 0x100,
        Highlight = 0x200
    }

    public enum HorizontalAlignmentOptions
    {
        Left = 0x1,
        Center = 0x2,
        Right = 0x4,
        Justified = 0x8,
        Flush = 0x10,
        Geometry = 0x20
    }

    // Each value combines a horizontal and a vertical alignment flag; only the default and the ones called are listed.
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101,
        MidlineLeft = 0x401
    }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        private TextAlignmentOptions _alignment = TextAlignmentOptions.TopLeft;

        public virtual string text { get; set; } = string.Empty;
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;

        public TextAlignmentOptions alignment
        {
            get => _alignment;
            set => _alignment = value;
        }

        // The low bits of the alignment hold its horizontal part.
        public HorizontalAlignmentOptions horizontalAlignment
        {
            get => (HorizontalAlignmentOptions)((int)_alignment & 0xFF);
            set => _alignment = (TextAlignmentOptions)(((int)_alignment & ~0xFF) | (int)value);
        }
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
