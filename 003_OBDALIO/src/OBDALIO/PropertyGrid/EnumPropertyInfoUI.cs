/*
 * Shows an enum property as a Dropdown whose options are the enum's names in GetNames order. The
 * selected option's text is parsed back into the enum value, and each selection change is sent to
 * the model.
 */
using System.Linq;
using UnityEngine.UI;

namespace OBDALIO.PropertyGrid
{
    public class EnumPropertyInfoUI : PropertyInfoUI
    {
        private Dropdown _dropdown;

        public override object UIValue
        {
            get
            {
                return System.Enum.Parse(PropertyInfo.PropertyType, _dropdown.options[_dropdown.value].text);
            }
            set
            {
                SetEnumValue(value);
            }
        }

        protected override void Start()
        {
            _dropdown = GetComponentInChildren<Dropdown>();
            _dropdown.ClearOptions();
            // The options must be filled before base.Start, because base.Start writes UIValue,
            // which looks up an option index.
            _dropdown.AddOptions(System.Enum.GetNames(PropertyInfo.PropertyType).ToList());
            _dropdown.onValueChanged.AddListener(_ =>
            {
                ViewToModel();
            });
            base.Start();
        }

        private void SetEnumValue(object enumValue)
        {            
            // Start added the options from this same name list, so a name's position in the list
            // is its option index.
            var selectedIndex = System.Enum.GetNames(PropertyInfo.PropertyType).ToList().IndexOf(enumValue.ToString());
            _dropdown.value = selectedIndex;
        }
    }
}
