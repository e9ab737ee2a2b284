/*
 * Edits a Vector3 property through three text fields for x, y and z. Reading UIValue parses each
 * field as a float, falling back to the model's component. Writing UIValue accepts a Vector3 or
 * comma-separated text. Ending an edit in any field sends the whole vector to the model.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using OBDALIO.Unity.SDK;

namespace OBDALIO.PropertyGrid
{
    public class Vector3ProeprtyInfoUI : PropertyInfoUI
    {
        [SerializeField] private InputField[] _inputs;

        public override object UIValue
        {
            get
            {
                return new Vector3(GetValue(0), GetValue(1), GetValue(2));
            }
            set
            {
                // values starts as zeros, so a string without exactly three comma-separated parts,
                // or a value of any other type, is logged and fills all three fields with 0.
                var values = new float[3];
                if (value is Vector3)
                {
                    Vector3 val = (Vector3)value;
                    values = val.ToArray();
                } else if (value is string valueStr)
                {
                    // A part that doesn't parse becomes 0, so "1,a,3" shows 1, 0 and 3.
                    var parsedValues = valueStr.Split(',').Select(ss => float.TryParse(ss, out var f) ? f : 0).ToArray();
                    if (parsedValues.Length == 3)
                        values = parsedValues;
                    else
                        this.LogError($"Failed parsing {valueStr} as vector3");

                }
                else
                {
                    this.LogError($"Failed setting bounds {nameof(UIValue)}, value: {value}");
                    
                }

                for (int i = 0; i < 3; i++)
                {
                    SetValue(i, values[i]);
                }
            }
        }

        private float GetValue(int i)
        {
            float val;
            // Text that doesn't parse falls back to the model's component, or to 0 when the model
            // holds no single Vector3, as on a mixed selection.
            if (float.TryParse(_inputs[i].text, out val))
                return val;

            Vector3 vec3;
            if (PropertyInfo.Value is Vector3)
            {
                vec3 = (Vector3)PropertyInfo.Value;
            }
            else
            {
                return 0;
            }
            return vec3[i];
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
    }
}
