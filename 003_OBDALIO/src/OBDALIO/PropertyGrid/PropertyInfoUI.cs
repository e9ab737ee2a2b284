/*
 * Base row of a property grid, which binds one PropertyInfoBase to UI widgets. Subclasses override
 * UIValue to read and write their widgets, and they call ViewToModel when an edit ends.
 * ModelToView goes the other way, and Update runs it again whenever the unfocused view no longer
 * matches the model, so changes made elsewhere show up. Start records the model's first value so
 * that the name label can mark changed values. Subclasses must find their widgets before calling
 * base.Start, because base.Start writes UIValue.
 */
using OBDALIO.MocapUI;
using OBDALIO.Unity.SDK;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.PropertyGrid
{
    public class PropertyInfoUI : MonoBehaviour
    {
        /// <summary>
        /// The model's value at Start. RefreshFontStyle compares the current value against it.
        /// </summary>
        private object _defaultValue;
        private FontStyle _defaultFontStyle;
        private Color _defaultFontColor;
        public PropertyGrid OwnerPropertyGrid;
        public PropertyInfoBase PropertyInfo;
        public Text PropertyNameText;
        public RectTransform InputField;
        public event EventHandler<(object oldValue, object newValue)> OnEndEdit;

        /// <summary>
        /// Only InputField children count, so toggle and dropdown rows never report focus.
        /// </summary>
        public virtual bool IsFocused => Array.Exists(GetComponentsInChildren<InputField>(), i => i.isFocused);
        /// <summary>
        /// IsDirty is true while the row is not focused and the UI value differs from the model.
        /// </summary>
        public virtual bool IsDirty => !IsFocused && !object.Equals(UIValue, PropertyInfo.Value);
        public virtual object UIValue { get { return null; } set { } }

        /// <summary>
        /// The value is written first, so the label style, the view and the OnEndEdit listeners all
        /// see the new model state.
        /// </summary>
        protected virtual void OnEndEditInternal(object oldValue, object newValue)
        {
            PropertyInfo.Value = newValue;
            RefreshFontStyle();
            ModelToView();
            OwnerPropertyGrid.ScrollTo(this);
            OnEndEdit?.Invoke(this, (oldValue, newValue));
        }

        public void ViewToModel()
        {
            var oldValue = PropertyInfo.Value;
            var newValue = PropertyInfo.ConvertFromObject(UIValue);

            // Values that print the same are treated as unchanged. The view is still refreshed so
            // the widgets show the model's own formatting: a typed "1.50" for a float of 1.5 is
            // shown again as "1.5".
            if (oldValue?.ToString() == newValue?.ToString())
            {
                ModelToView();
                return;
            }

            if (OwnerPropertyGrid && OwnerPropertyGrid.IsAllowUndo)
            {
                // Redo applies the new value. Undo applies the old value again with the arguments
                // swapped, then selects the row's first Selectable.
                UndoManager.Execute($"Edit {PropertyInfo.Name} {oldValue} >> {newValue}", () =>
                 {
                     OnEndEditInternal(oldValue, newValue);
                 }, () =>
                 {
                     OnEndEditInternal(newValue, oldValue);
                     var selectable = GetComponentInChildren<Selectable>();
                     if (selectable)
                     {
                         selectable.Select();
                     }
                 });
            }
            else
            {
                OnEndEditInternal(oldValue, newValue);
            }
        }
        public void ModelToView()
        {
            UIValue = PropertyInfo.Value;
            RefreshFontStyle();
        }

        private void RefreshFontStyle()
        {
            if (!PropertyNameText)
            {
                return;
            }

            // Example: a value of 5 at Start that is now 7 makes the label bold and white, with a
            // trailing "*". Returning to 5 restores the stored style.
            var isSameAsDefaultValue = object.Equals(PropertyInfo.Value, _defaultValue);
            PropertyNameText.text = PropertyInfo.Name.CamelcaseToWords();

            if (isSameAsDefaultValue)
            {
                PropertyNameText.fontStyle = _defaultFontStyle;
                PropertyNameText.color = _defaultFontColor;
            }
            else
            {
                PropertyNameText.fontStyle = FontStyle.Bold;
                PropertyNameText.color = Color.white;
                PropertyNameText.text = PropertyNameText.text + "*";
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. The row's second
        /// child is taken as the input widget.
        /// </summary>
        private void Reset()
        {
            PropertyNameText = GetComponentInChildren<Text>();
            if (transform.childCount > 1)
            {
                InputField = transform.GetChild(1) as RectTransform;
            }
        }

        protected virtual void Start()
        {
            this.AreFieldsAssigned(nameof(PropertyInfo), nameof(PropertyNameText), nameof(InputField));
            PropertyNameText.text = PropertyInfo.Name.CamelcaseToWords();
            name = PropertyNameText.text;
            _defaultValue = PropertyInfo.Value;
            _defaultFontColor = PropertyNameText.color;
            _defaultFontStyle = PropertyNameText.fontStyle;
            ModelToView();

        }

        /// <summary>
        /// Checking on every frame keeps the row in step with changes made outside it, but the row
        /// never overwrites text while its field has focus.
        /// </summary>
        private void Update()
        {
            if (IsDirty)
            {
                ModelToView();
            }
        }
    }
}
