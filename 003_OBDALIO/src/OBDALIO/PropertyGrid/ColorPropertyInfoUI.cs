/*
 * Edits a Color property through one text field that holds RGBA hex. Reading UIValue parses that
 * hex. Writing UIValue accepts a Color, or text in the "RGBA(r, g, b, a)" form, which TryParseRGBA
 * turns into a Color first. Ending an edit sends the color to the model through ViewToModel.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using OBDALIO.Unity.SDK;

namespace OBDALIO.PropertyGrid
{
    public class ColorPropertyInfoUI : PropertyInfoUI
    {
        private InputField _inputField;

        public override object UIValue
        {
            get
            {
                var color = Color.white;
                string val = _inputField.text;
                // The setter writes hex without a leading '#', but TryParseHtmlString needs one
                // for hex, so the second attempt adds it. For example, "FF000080" fails the first
                // attempt, and "#FF000080" then gives red with alpha 128/255, about 0.5.
                if (!ColorUtility.TryParseHtmlString(val, out color) &&
                    !ColorUtility.TryParseHtmlString('#' + val, out color))
                {
                    this.LogError($"Failed to parse color string: {val}");
                }
                return color;
            }
            set
            {
                if (value is Color)
                {
                    Color val = (Color)value;
                    // Written as RGBA hex, so alpha is kept when the color is read back.
                    _inputField.text = ColorUtility.ToHtmlStringRGBA(val);
                    return;
                }

                if (value is string)
                {
                    Color color;
                    if (TryParseRGBA(value as string, out color))
                    {
                        UIValue = color;
                        return;
                    }
                }

                this.LogError($"Failed setting color {nameof(UIValue)}, value: {value}");
            }
        }

        /// <summary>
        /// Throwing form of TryParseRGBA, for callers that treat text that doesn't parse as an
        /// error.
        /// </summary>
        public static Color ParseRGBA(string s)
        {
            Color color;
            if (!TryParseRGBA(s, out color))
            {
                throw new FormatException($"Invalid Color format: {s}");
            }
            return color;
        }

        /// <summary>
        /// Reads text in the form Unity's Color.ToString writes, such as "RGBA(1.000, 0.500, 0.000,
        /// 1.000)". The regex isn't anchored, so the pattern may sit inside longer text. Its
        /// components allow only digits and dots, so negative or exponent forms don't match.
        /// </summary>
        public static bool TryParseRGBA(string s, out Color color)
        {
            color = new Color();
            // Define a regular expression to match the RGBA components
            var regex = new Regex(@"RGBA\(\s*([\d.]+),\s*([\d.]+),\s*([\d.]+),\s*([\d.]+)\s*\)");
            var match = regex.Match(s);

            if (!match.Success)
            {
                return false;
            }

            // Extract RGBA values as strings
            string rStr = match.Groups[1].Value;
            string gStr = match.Groups[2].Value;
            string bStr = match.Groups[3].Value;
            string aStr = match.Groups[4].Value;

            // Parse RGBA values into floats
            if (float.TryParse(rStr, NumberStyles.Float, CultureInfo.InvariantCulture, out float r) && float.TryParse(gStr, NumberStyles.Float, CultureInfo.InvariantCulture, out float g) && float.TryParse(bStr, NumberStyles.Float, CultureInfo.InvariantCulture, out float b) && float.TryParse(aStr, NumberStyles.Float, CultureInfo.InvariantCulture, out float a))
            {
                // Create a new Color object
                color = new Color(r, g, b, a);
                return true;
            }
            return false;
        }

        protected override void Start()
        {
            // ViewToModel runs once when an edit ends, not on each keystroke.
            this._inputField = InputField.GetComponent<InputField>();
            this._inputField.onEndEdit.AddListener(_ =>
            {
                ViewToModel();
            });
            base.Start();
        }
    }
}
