/*
 * Shows a string property as an InputField whose text is the UI value. A null value is shown as
 * empty text, and ending an edit sends the text to the model.
 */
using UnityEngine;
using UnityEngine.UI;
using OBDALIO.Unity.SDK;

namespace OBDALIO.PropertyGrid
{
    public class StringPropertyInfoUI : PropertyInfoUI
    {
        private InputField _inputField;

        public override object UIValue
        {
            get
            {
                return _inputField.text;
            }
            set
            {
                _inputField.text = value?.ToString() ?? "";
            }
        }

        protected override void Start()
        {
            // The field must be found before base.Start, because base.Start calls ModelToView,
            // which writes into it.
            _inputField = InputField.GetComponent<InputField>();

            _inputField.onEndEdit.AddListener(_ =>
            {
                ViewToModel();
            });

            base.Start();
        }
    }
}
