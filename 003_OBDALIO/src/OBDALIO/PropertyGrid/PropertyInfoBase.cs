/*
 * Wraps one public field or property shared by one or more selected objects. It keeps
 * reflection-based getter and setter delegates, converts text into the member's type, and reports
 * a combined value for the whole selection. GetProperties is the entry point: it reads the first
 * item's type, keeps members of supported types declared on that type itself, and builds one
 * instance per member over all items. Value reads every item and reports a value only when all
 * items agree, and it writes one converted value to every item. A member without a setter is
 * read-only.
 */
using OBDALIO.MocapUI;
using OBDALIO.Unity.SDK;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using UnityEngine;
using FieldInfo = System.Reflection.FieldInfo;
using Object = System.Object;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace OBDALIO.PropertyGrid
{
    public sealed partial class PropertyInfoBase
    {
        /// <summary>
        /// A member's type must be in this set to be shown. Fields may also be any enum, but
        /// properties must use one of these types.
        /// </summary>
        public static HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(int),
            typeof(bool),
            typeof(string),
            typeof(double),
            typeof(float),
            typeof(UnityEngine.Vector3),
            typeof(UnityEngine.Bounds),
            typeof(UnityEngine.Color),
        };

        private System.Action<Object, Object> _setter;
        private System.Func<Object, Object> _getter;

        #region Public Properties...

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public TypeConverter TypeConverter { get; private set; }

        public Object[] Items { get; private set; }
        public bool IsReadOnly => _setter == null;
        public string Header { get; private set; }

        public Object Value
        {
            get
            {
                // Distinct compares boxed values with Equals, so items holding 3, 3 and 3 give 3,
                // while items holding 3 and 4 give null, which is the mixed-selection case.
                var values = Items.Select(item => _getter(item)).Distinct().ToArray();
                return values.Length == 1 ? values[0] : null;
            }
            set
            {
                if (IsReadOnly)
                    return;

                // The value is converted once, and that single result is written to every selected
                // item. Text that doesn't convert on a mixed selection has no shared value to fall
                // back on, so nothing is written.
                var v = ConvertFromObject(value);
                if (value is string && v == null)
                    return;
                foreach (var item in Items)
                    _setter(item, v);
            }
        }

        public string StringValue
        {
            get
            {
                return Value?.ToString() ?? "";
            }
            set
            {
                Value = value;
            }
        }

        #endregion Public Properties...

        private PropertyInfoBase(string name, Type type, Func<Object, Object> getter, Action<Object, Object> setter, Object[] items)
        {
            Name = name;
            PropertyType = type;
            Items = items;
            _getter = getter;
            _setter = setter;
            TypeConverter = TypeDescriptor.GetConverter(this.PropertyType);
        }

        private PropertyInfoBase(Object[] items, FieldInfo field)
            : this(field.Name, field.FieldType, field.GetValue, field.IsInitOnly ? null : field.SetValue, items)
        {
            Header = field.GetCustomAttribute<HeaderAttribute>()?.header;
        }

        private PropertyInfoBase(Object[] items, PropertyInfo property)
            : this(property.Name, property.PropertyType, property.GetValue, property.SetMethod?.IsPublic == true ? property.SetValue : null, items)
        {
        }

        /// <summary>
        /// A string for a non-string member goes through the type's TypeConverter. If that throws,
        /// the error is logged and the current combined Value is returned instead, which is null on
        /// a mixed selection. Any other value is returned as given: a null for a value type, or a
        /// value of another type, is only logged.
        /// </summary>
        public Object ConvertFromObject(Object value)
        {
            if (value is string && PropertyType != typeof(string))
            {
                try
                {
                    value = TypeConverter.ConvertFromString(value as string);

                }
                catch (Exception e)
                {
                    this.LogError($"Cannot convert: {value} to {PropertyType.Name} type. Error: {e.Message}");
                    value = Value;
                }
            }
            else
            {
                if(value == null && !PropertyType.IsClass)
                {
                    this.LogError($"Cannot convert null value to {PropertyType.Name} type.");
                }
                else if (value != null && value.GetType() != PropertyType)
                {
                    this.LogError($"Cannot convert from value type: {value.GetType().Name} to property type: {PropertyType.Name}.");
                }
            }

            return value;
        }

        public static PropertyInfoBase[] GetProperties(params object[] items)
        {
            if (items == null || !items.Any())
            {
                return new PropertyInfoBase[0];
            }
            // Members are read from the first item's type only, and the DeclaringType == type
            // check drops inherited members. Fields come before properties in the result.
            Type[] itemTypes = items.Select(item => item.GetType()).Distinct().ToArray();

            var type = itemTypes[0];
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

           FieldInfo[] supportedFields = fields
                          .Where(f => IsSupported(f.FieldType) && f.DeclaringType == type)
                          .ToArray();

            PropertyInfo[] supportedProperties = properties
                            .Where(f => SupportedTypes.Contains(f.PropertyType) && f.DeclaringType == type)
                            .ToArray();

            PropertyInfoBase[] infoFields = supportedFields.Select(f => new PropertyInfoBase(items, f)).ToArray();
            PropertyInfoBase[] infoProperties = supportedProperties.Select(p => new PropertyInfoBase(items, p)).ToArray();

            return infoFields.Concat(infoProperties).ToArray();
        }

        private static bool IsSupported(Type type)
        {
            return type.IsEnum || SupportedTypes.Contains(type);
        }
    }
}
