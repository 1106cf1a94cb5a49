/*
 * Sorts values by the Order of the DisplayAttribute on the field named by each value's ToString().
 * For an enum value that string is its member name, so enum members sort by display order instead
 * of by number. Values without the attribute fall back to their own IComparable ordering. The
 * non-generic form serves APIs that take IComparer, the generic form those that take IComparer<T>,
 * and both use the same logic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace CalsaRen.Common.Comparers
{
    public class DisplayOrderComparer : IComparer
    {
        public int Compare(object? x, object? y)
        {
            // x and y must not be null, because GetType is called on them. A combined flags value
            // such as "A, B" names no field, so GetField returns null and the attribute stays
            // null.
            DisplayAttribute? attX = x.GetType()
                .GetField(x.ToString())
                ?.GetCustomAttributes(typeof(DisplayAttribute), false)
                .Cast<DisplayAttribute>()
                .FirstOrDefault();
            DisplayAttribute? attY = y.GetType()
                .GetField(y.ToString())
                ?.GetCustomAttributes(typeof(DisplayAttribute), false)
                .Cast<DisplayAttribute>()
                .FirstOrDefault();

            if (attX != null && attY != null)
            {
                // An attribute with no Order set counts as int.MaxValue, so it sorts after every
                // ordered member. For example, Order 2 against no Order compares 2 with
                // int.MaxValue and gives a negative result. Two members with the same Order
                // compare as 0.
                int orderX = attX.GetOrder() ?? int.MaxValue;
                int orderY = attY.GetOrder() ?? int.MaxValue;
                return orderX.CompareTo(orderY);
            }
            else
            {
                // Used when either side lacks the attribute, so an attributed value and an
                // unattributed one compare by natural order, not by Order.
                return ((IComparable)x).CompareTo(y);
            }
        }
    }
    
    public class DisplayOrderComparer<T> : IComparer<T> where T : IComparable
    {
        public int Compare(T? x, T? y)
        {
            DisplayAttribute? attX = x.GetType()
                .GetField(x.ToString())
                ?.GetCustomAttributes(typeof(DisplayAttribute), false)
                .Cast<DisplayAttribute>()
                .FirstOrDefault();
            DisplayAttribute? attY = y.GetType()
                .GetField(y.ToString())
                ?.GetCustomAttributes(typeof(DisplayAttribute), false)
                .Cast<DisplayAttribute>()
                .FirstOrDefault();

            if (attX != null && attY != null)
            {
                int orderX = attX.GetOrder() ?? int.MaxValue;
                int orderY = attY.GetOrder() ?? int.MaxValue;
                return orderX.CompareTo(orderY);
            }
            else
            {
                return x.CompareTo(y);
            }
        }
    }
}
