/*
 * A MonoBehaviour that builds an editable UI from the properties of a set of objects. Show clears
 * Content, groups each item's properties into category panels, creates a field prefab chosen by
 * property type and records each field under its (item, property name) pair. Update calls Show
 * again whenever Items refers to a different array than the last one shown. It also moves focus
 * through the collected selectables on Tab, scrolling the focused field into view with a
 * coroutine. The search bar hides fields whose names do not match and hides empty categories. Each
 * field's end-of-edit is re-raised through OnEndEdit.
 */
using OBDALIO.Unity.SDK;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.PropertyGrid
{
    public class PropertyGrid : MonoBehaviour
    {
        public event EventHandler<PropertyGridEventArgs> OnEndEdit;

        /// <summary>
        /// The key pairs the item reference with the property name. Show adds to this map, Clear
        /// empties it, and ModelToView looks fields up in it.
        /// </summary>
        private readonly Dictionary<Tuple<object, string>, PropertyInfoUI> _propertyUIByItemPropertyName = new Dictionary<Tuple<object, string>, PropertyInfoUI>();

        public float ScrollAnimationDuration = 0.2f;

        [Header("UI")]
        public RectTransform Content;
        public InputField SearchBar;
        public PropertyGridCategory CategoryPrefab;

        [Header("Input Fields")]
        public StringPropertyInfoUI StringField;
        public PropertyInfoUI IntField;
        public PropertyInfoUI FloatField;
        public PropertyInfoUI DoubleField;
        public BoolPropertyInfoUI BoolField;
        public Vector3ProeprtyInfoUI Vector3Field;
        public BoundsProeprtyInfoUI BoundsField;
        public EnumPropertyInfoUI EnumField;
        public ColorPropertyInfoUI ColorField;

        [Header("Inputs")]
        public bool IsAllowUndo = true;
        /// <summary>
        /// Compared by reference against _items. Assigning a new array triggers a rebuild on the
        /// next Update, but changing elements in place does not.
        /// </summary>
        public object[] Items = new object[0];
        public Component[] Components;

        /// <summary>
        /// The array last passed to Show. Clear sets it to null, which makes IsDirty true again
        /// while Items is non-null.
        /// </summary>
        private object[] _items;

        private UnityEngine.UI.Selectable[] _selectables;

        private ScrollRect _scrollRect;

        public Dictionary<Tuple<object, string>, PropertyInfoUI> PropertyUIByItemPropertyName
        {
            get
            {
                return _propertyUIByItemPropertyName;
            }
        }

        public bool IsDirty
        {
            get { return Items != _items; }
            private set { _items = null; }
        }

        void Reset()
        {
            // Reset runs when the component is added or reset in the editor and defaults Content
            // to this object's own RectTransform.
            Content = transform as RectTransform;
        }

        void Start()
        {
            // Items is replaced by the serialized Components. Because _items is still null, the
            // first Update shows them.
            Items = Components;

            SearchBar.onValueChanged.AddListener((v) =>
            {
                Filter(v);
            });

            // The ScrollRect is searched from Content upward. If none is found, ScrollTo only logs
            // a warning.
            _scrollRect = Content.GetComponentInParent<ScrollRect>();
        }

        /// <summary>
        /// Types without a case here, including numeric ones, get StringField.
        /// </summary>
        private PropertyInfoUI GetPrefab(Type type)
        {
            if (type == typeof(string))
            {
                return StringField;
            }
            if (type == typeof(bool))
            {
                return BoolField;
            }
            if (type == typeof(Vector3))
            {
                return Vector3Field;
            }
            if (type == typeof(Bounds))
            {
                return BoundsField;
            }
            if (type.IsEnum)
            {
                return EnumField;
            }
            if (type == typeof(Color))
            {
                return ColorField;
            }

            return StringField;
        }

        private IEnumerator AnimateScroll(float target)
        {
            // The coroutine interpolates from the current position using the timer's SmoothFactor,
            // one step per frame while IsRunning. The final assignment makes it land exactly on
            // the target.
            var source = _scrollRect.verticalNormalizedPosition;
            var timer = new AnimationTimer(ScrollAnimationDuration);
            while (timer.IsRunning)
            {
                _scrollRect.verticalNormalizedPosition = Mathf.Lerp(source, target, timer.SmoothFactor);
                yield return null;
            }

            _scrollRect.verticalNormalizedPosition = target;
        }

        public void ScrollTo(PropertyInfoUI propertyInfoUI)
        {
            if (!propertyInfoUI)
            {
                this.LogError("Cannot scroll to property. PropertyInfoUI is null.");
                return;
            }

            if (!_scrollRect)
            {
                this.LogWarning($"Cannot scroll to {propertyInfoUI.PropertyInfo.Name}. ScrollRect is not assigned.");
                return;
            }

            // Any running scroll animation is stopped first, so that two coroutines do not fight
            // over the position.
            StopAllCoroutines();
            float offset = _scrollRect.ComputeElementVisibilityScrollOffset(propertyInfoUI.transform as RectTransform);
            // A hidden grid (e.g. while a preset loads from another tab) has nothing to scroll.
            if (offset != 0 && isActiveAndEnabled)
            {
                // The target is the current position plus the offset needed to reveal the field.
                StartCoroutine(AnimateScroll(_scrollRect.verticalNormalizedPosition + offset));
            }
        }

        public PropertyGridCategory CreateCategory(string title)
        {
            var instance = Instantiate(CategoryPrefab, Content);
            instance.Title = title;

            return instance;
        }

        public void Show(params object[] items)
        {
            // Clear destroys the old UI and empties the map, so keys from a previous Show cannot
            // collide with new ones.
            Clear();

            // Setting both fields to the same array makes IsDirty false, which stops Update from
            // calling Show again.
            Items = _items = items;
            var selectable = new List<UnityEngine.UI.Selectable>();

            for (int i = 0; i < Items.Length; ++i)
            {
                var item = Items[i];

                // The category title comes from the type name with "Consumer" removed and spaces
                // added, so MeshRendererConsumer becomes "Mesh Renderer".
                string category = item.GetType().Name.Replace("Consumer", "").CamelcaseToWords();

                var properties = PropertyInfoBase.GetProperties(item);
                // propertyCategory and categoryInstance are reset for each item, so every item
                // starts in its own panel. A Header applies to that property and to later ones
                // until another Header appears.
                string propertyCategory = category;
                PropertyGridCategory categoryInstance = null;
                foreach (PropertyInfoBase property in properties)
                {
                    if (!string.IsNullOrEmpty(property.Header))
                    {
                        propertyCategory = property.Header;
                    }

                    // A new panel is created whenever the title changes, so non-adjacent
                    // properties with the same header get separate panels.
                    if (!(categoryInstance) || categoryInstance.Title != propertyCategory)
                    {
                        categoryInstance = CreateCategory(propertyCategory);
                    }

                    var originalPrefab = GetPrefab(property.PropertyType);
                    var instance = Instantiate(originalPrefab, categoryInstance.Content);

                    // Add throws if the same (item, name) pair is already present, for example
                    // when one object is passed twice.
                    _propertyUIByItemPropertyName.Add(new Tuple<object, string>(item, property.Name), instance);

                    instance.PropertyInfo = property;
                    instance.OwnerPropertyGrid = this;
                    instance.gameObject.SetActive(true);
                    instance.enabled = true;
                    // instance is declared inside the loop, so each handler captures its own
                    // field.
                    instance.OnEndEdit += (oldValue, newValue) =>
                    {
                        OnEndEdit?.Invoke(this, new PropertyGridEventArgs(instance, oldValue, newValue));
                    };
                    // Selectables are gathered in creation order, and that order becomes the Tab
                    // navigation order.
                    selectable.AddRange(instance.GetComponentsInChildren<UnityEngine.UI.Selectable>());
                }
            }

            _selectables = selectable.ToArray();
        }

        public void Clear()
        {
            _propertyUIByItemPropertyName.Clear();
            // Children are copied to an array before destruction so that the loop does not walk a
            // hierarchy that is changing. Destroy takes effect at the end of the frame.
            foreach (Transform child in Content.Cast<Transform>().ToArray())
            {
                Destroy(child.gameObject);
            }

            // Because _items becomes null, Update calls Show(Items) again on the next frame unless
            // Items is also replaced.
            _items = null;
        }

        public void ModelToView()
        {
            foreach (var ui in _propertyUIByItemPropertyName.Values)
            {
                ui.ModelToView();
            }
        }

        public void ModelToView(object item, string propertyName)
        {
            if (_propertyUIByItemPropertyName.TryGetValue(new Tuple<object, string>(item, propertyName), out var propertyInfoUI))
            {
                propertyInfoUI.ModelToView();
            }
            else
            {
                this.LogError($"Could not find {item}.{propertyName} property.");
            }
        }

        private void Navigate(int direction)
        {
            var current = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            var selectable = current ? current.GetComponent<UnityEngine.UI.Selectable>() : null;
            var index = Array.IndexOf(_selectables, selectable);

            if (index >= 0)
            {
                // Adding the length before the modulo wraps in both directions. For example, index
                // 0 with direction −1 over 5 selectables gives (0 − 1 + 5) % 5 = 4.
                var next = _selectables[(index + direction + _selectables.Length) % _selectables.Length];
                next.Select();
                // The field that owns the newly selected control is scrolled into view.
                ScrollTo(next.GetComponentInParent<PropertyInfoUI>());
            }
        }


        /// <param name="pattern">Case-insensitive wildcard string (can contain * and ?)</param>
        /// <param name="input">String value to match with</param>
        private static bool IsMatch(string pattern, string input)
        {
            // Without a *, the pattern becomes a substring match: "pos" matches "LocalPosition".
            // With a *, the whole name must match, so "pos*" matches "Position" but not
            // "LocalPosition". An empty filter becomes "**" and matches everything.
            if (!pattern.Contains("*"))
            {
                pattern = $"*{pattern}*"; // Each pattern should cointain each other at the very least.
            }

            // Convert wildcard pattern to regex
            string regexPattern = "^" + Regex.Escape(pattern)
                                   .Replace(@"\*", ".*")   // Convert * to .*
                                   .Replace(@"\?", ".")    // Convert ? to .
                                   + "$";

            return Regex.IsMatch(input, regexPattern, RegexOptions.IgnoreCase);
        }

        public void Filter(string filter)
        {
            // Enable all categories
            foreach (var category in GetComponentsInChildren<PropertyGridCategory>(true))
            {
                // Categories are activated first so that the activeInHierarchy checks below
                // reflect each field's own state rather than a hidden parent.
                category.gameObject.SetActive(true);
                category.IsFiltered = !string.IsNullOrEmpty(filter);
            }

            // Enable only filtered items
            foreach (var item in GetComponentsInChildren<PropertyInfoUI>(true))
            {
                bool active = IsMatch(filter, item.PropertyInfo.Name);

                // SetActive is called only when the state actually changes.
                if (item.gameObject.activeInHierarchy != active)
                {
                    item.gameObject.SetActive(active);
                }
            }

            // Hide sections with all items hidden.
            // Ensure this is done in a single pass, not upon each individual item hide-show.
            foreach (var category in GetComponentsInChildren<PropertyGridCategory>(true))
            {
                // A category stays visible only if at least one of its fields is still active
                // after filtering.
                bool active = category.Content.GetComponentsInChildren<PropertyInfoUI>(true).Any(i => i.gameObject.activeInHierarchy);
                category.gameObject.SetActive(active);
                if (active)
                {
                    category.Refresh();
                }
            }
        }

        void Update()
        {
            if (IsDirty)
            {
                Show(Items);
            }

            if (Input.GetKeyUp(KeyCode.Tab))
            {
                // Tab moves forward. Holding either Shift key when Tab is released moves backward.
                int direction = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? -1 : 1;
                Navigate(direction);
            }
        }

        /// <summary>
        /// Carries the edited field's UI and its old and new values to OnEndEdit subscribers.
        /// </summary>
        public class PropertyGridEventArgs : EventArgs
        {
            public PropertyInfoUI PropertyInfoUI;
            public object OldValue;
            public object NewValue;

            public PropertyGridEventArgs(PropertyInfoUI propertyInfoUI, object oldValue, object newValue)
            {
                PropertyInfoUI = propertyInfoUI;
                this.OldValue = oldValue;
                this.NewValue = newValue;
            }
        }
    }

}
