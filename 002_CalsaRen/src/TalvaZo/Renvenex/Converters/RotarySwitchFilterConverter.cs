/*
 * Multi-binding converter for rotary switch modifier modes. It returns a new list of values[0]
 * without the mode in values[1] and without None. If the inputs are not that sequence and mode,
 * values[0] comes back as it is.
 */
using TalvaZo.Renvenex.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TalvaZo.Renvenex.Converters
{
    public class RotarySwitchFilterConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is IEnumerable<RenvenexRotarySwitchModifierMode> enumerableValue && values[1] is RenvenexRotarySwitchModifierMode filterValue)
            {
                // For example, a sequence None, X, Y filtered by X gives a list holding only Y.
                // With None as the filter, None is the only mode dropped.
                return enumerableValue
                    .Where(item =>
                        item != filterValue &&
                        item != RenvenexRotarySwitchModifierMode.None)
                    .ToList();
            }

            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
