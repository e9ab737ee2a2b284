/*
 * Shows a bool property as a Unity Toggle. The toggle's isOn state is the row's UI value, and each
 * change of the toggle sends that state to the model through ViewToModel.
 */
using OBDALIO.Unity.SDK;
using UnityEngine;
using UnityEngine.UI;


namespace OBDALIO.PropertyGrid
{
    public class BoolPropertyInfoUI : PropertyInfoUI
    {
        private Toggle _inputField;

        public override object UIValue
        {
            get
            {
                return _inputField.isOn;
            }
            set
            {
                // A bool is written straight to the toggle. A string is parsed with bool.TryParse,
                // which ignores case, so "true" and "False" both work, and the parsed bool goes
                // back through this setter. Any other value is only logged.
                if (value is bool)
                {
                    bool val = (bool)value;
                    _inputField.isOn = val;
                    return;
                }

                if (value is string)
                {
                    bool val;
                    if (bool.TryParse(value as string, out val))
                    {
                        UIValue = val;
                        return;
                    }
                }

                this.LogError($"Failed setting bool {nameof(UIValue)}, value: {value}");
            }
        }

        protected override void Start()
        {
            // The toggle must be found before base.Start runs, because base.Start calls
            // ModelToView, which writes UIValue into it.
            _inputField = InputField.GetComponent<Toggle>();

            _inputField.onValueChanged.AddListener(_ =>
            {
                ViewToModel();
            });
            base.Start();
        }
    }
}
