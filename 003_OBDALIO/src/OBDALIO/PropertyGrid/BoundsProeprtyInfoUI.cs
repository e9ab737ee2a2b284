/*
 * Edits a Bounds property through six text fields: the first three hold the center and the last
 * three the size. Reading UIValue builds a Bounds from the fields, and each field falls back to
 * the model's value when its text doesn't parse. Writing UIValue fills the fields from a Bounds,
 * or from text in Unity's Bounds string form, which Parse turns into a Bounds first. Ending an
 * edit in any field sends the whole value to the model through ViewToModel.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using OBDALIO.Unity.SDK;

namespace OBDALIO.PropertyGrid
{
    public class BoundsProeprtyInfoUI : PropertyInfoUI
    {
        /// <summary>
        /// Must hold six fields in the order center x, y, z, then size x, y, z, because GetValue
        /// and SetValue index it from 0 to 5.
        /// </summary>
        [SerializeField] private InputField[] _inputs;
        public override object UIValue
        {
            get
            {
                return new Bounds(new Vector3(GetValue(0), GetValue(1), GetValue(2)), new Vector3(GetValue(3), GetValue(4), GetValue(5)));
            }
            set
            {
                if (value is Bounds)
                {
                    Bounds bounds = (Bounds)value;
                    for (int i = 0; i < 3; i++)
                    {
                        SetValue(i, bounds.center[i]);
                    }

                    for (int i = 0; i < 3; i++)
                    {
                        SetValue(i + 3, bounds.size[i]);
                    }
                    return;
                }

                if (value is string)
                {
                    // Parse throws FormatException on text that doesn't match its pattern, and
                    // that exception leaves this setter.
                    UIValue = Parse(value as string);
                    return;
                }

                this.LogError($"Failed setting bounds {nameof(UIValue)}, value: {value}");
            }
        }

        private float GetValue(int i)
        {
            float val;
            if (float.TryParse(_inputs[i].text, out val))
                return val;

            // A field whose text doesn't parse as a float takes the model's matching component, so
            // a cleared field reads back as its current value. With a mixed selection, Value is
            // null and the field reads as 0.
            if (PropertyInfo.Value is Bounds)
            {
                Bounds bounds = (Bounds)PropertyInfo.Value;
                return i < 3 ? bounds.center[i] : bounds.size[i - 3];
            }
            return 0;
        }

        private void SetValue(int i, float value)
        {
            _inputs[i].text = value.ToString();
        }

        protected override void Start()
        {
            foreach (var inp in _inputs)
            {
                inp.onEndEdit.AddListener(_ =>
                {
                    ViewToModel();
                });
            }
            base.Start();
        }

        /// <summary>
        /// Example: "Center: (1.00, 2.00, 3.00), Extents: (0.50, 0.50, 0.50)" gives center (1, 2,
        /// 3) and size (1, 1, 1), because a Bounds size is twice its extents.
        /// </summary>
        public Bounds Parse(string s)
        {
            // Define a regular expression to match the Center and Extents values
            var regex = new Regex(@"Center:\s*\(([^)]+)\),\s*Extents:\s*\(([^)]+)\)");
            var match = regex.Match(s);

            if (!match.Success)
            {
                throw new FormatException($"Invalid Bounds format: {s}");
            }

            // Extract Center and Extents as strings
            string centerStr = match.Groups[1].Value;
            string extentsStr = match.Groups[2].Value;

            // Parse Center and Extents into Vector3 objects
            var center = ParseVector3(centerStr);
            var extents = ParseVector3(extentsStr);

            // Create a new Bounds object
            return new Bounds(center, extents * 2f);
        }

        private Vector3 ParseVector3(string vectorString)
        {
            // Each part is parsed with the invariant culture, so a dot is the decimal separator
            // whatever the system locale. The default number style also allows the space after
            // each comma, as in " 2.00".
            var components = vectorString.Split(',');
            if (components.Length != 3)
            {
                this.LogError($"Failed parsing bounds: {vectorString}");
                return Vector3.zero;
            }

            return new Vector3(
                float.Parse(components[0], CultureInfo.InvariantCulture),
                float.Parse(components[1], CultureInfo.InvariantCulture),
                float.Parse(components[2], CultureInfo.InvariantCulture)
            );
        }
    }
}
