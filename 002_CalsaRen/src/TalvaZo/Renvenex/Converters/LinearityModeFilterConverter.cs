/*
 * Multi-binding converter that takes a sequence of RenvenexLinearityMode in values[0] and one mode
 * in values[1]. It returns a new list without every entry equal to that mode. Any other input
 * passes values[0] through unchanged.
 */
using TalvaZo.Renvenex.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TalvaZo.Renvenex.Converters
{
    public class LinearityModeFilterConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // At least two bound values are needed, because values[1] is indexed directly.
            if (values[0] is IEnumerable<RenvenexLinearityMode> enumerableValue && values[1] is RenvenexLinearityMode filterValue)
            {
                return enumerableValue.Where(item => item != filterValue).ToList();
            }

            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
