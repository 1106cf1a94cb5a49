/*
 * Converts an enum value to display text for WPF bindings. The value's name is looked up as a
 * field of its enum type. That field's DescriptionAttribute text is shown when it is present and
 * non-empty, and the name itself is shown otherwise. Conversion is one-way.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Data;

namespace TalvaZo.Renvenex.Converters
{
    public class EnumDescriptionTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // A flags combination or an undefined number has no single field by that name, so
                // GetField returns null and the result falls through to an empty string.
                FieldInfo fieldInfo = value.GetType().GetField(value.ToString());
                if (fieldInfo != null)
                {
                    var attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    return ((attributes.Length > 0) && (!string.IsNullOrEmpty(attributes[0].Description))) ? attributes[0].Description : value.ToString();
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
