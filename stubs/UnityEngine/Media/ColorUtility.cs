// Stand-in for the Unity engine (UnityEngine): html color strings and the camera's frustum planes; only the members the project calls.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static partial class ColorUtility
    {
        private static readonly Dictionary<string, string> Named = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            ["red"] = "FF0000FF", ["cyan"] = "00FFFFFF", ["blue"] = "0000FFFF", ["darkblue"] = "0000A0FF",
            ["lightblue"] = "ADD8E6FF", ["purple"] = "800080FF", ["yellow"] = "FFFF00FF", ["lime"] = "00FF00FF",
            ["fuchsia"] = "FF00FFFF", ["white"] = "FFFFFFFF", ["silver"] = "C0C0C0FF", ["grey"] = "808080FF",
            ["black"] = "000000FF", ["orange"] = "FFA500FF", ["brown"] = "A52A2AFF", ["maroon"] = "800000FF",
            ["green"] = "008000FF", ["olive"] = "808000FF", ["navy"] = "000080FF", ["teal"] = "008080FF",
            ["aqua"] = "00FFFFFF", ["magenta"] = "FF00FFFF",
        };

        // "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or a color name.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (string.IsNullOrEmpty(htmlString))
            {
                return false;
            }
            string hex;
            if (htmlString[0] == '#')
            {
                hex = htmlString.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                {
                    var wide = new System.Text.StringBuilder();
                    foreach (char c in hex)
                    {
                        wide.Append(c).Append(c);
                    }
                    hex = wide.ToString();
                }
                if (hex.Length == 6)
                {
                    hex += "FF";
                }
            }
            else if (!Named.TryGetValue(htmlString, out hex))
            {
                return false;
            }
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint v))
            {
                return false;
            }
            color = new Color((v >> 24) / 255f, ((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f);
            return true;
        }

        public static string ToHtmlStringRGB(Color color) =>
            ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");

        public static string ToHtmlStringRGBA(Color color) => ToHtmlStringRGB(color) + ToByte(color.a).ToString("X2");

        private static byte ToByte(float value) => (byte)Mathf.Round(Mathf.Clamp01(value) * 255f);
    }

    public static partial class GeometryUtility
    {
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) =>
            CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes);
    }
}
