/*
 * Copies a List<string> into a new List<object> for binding and maps a list of objects back to
 * strings; exceptions in either direction are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class ListOfStrings2ListOfObjects2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A value that is not a List<string> makes the Count access throw and ends in the
                // catch with an empty list, so only a non-empty List<string> is copied.
                if (value == null || (value as List<string>).Count == 0)
                    return new List<object>();

                // The cast works through IEnumerable covariance; the result is a new list, not the
                // source.
                return new List<object>((IEnumerable<object>)value);
            }
            catch (Exception) { }
            return new List<object>();
        }

        /// <summary>
        /// Maps each object back through ToString into a list of strings.
        /// </summary>
        public object ConvertBack(object value,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return null;

                // A null element, or a value that is not a List<object>, throws here and yields
                // null.
                return (value as List<object>).Select(o => o.ToString()).ToList();
            }
            catch (Exception) { }
            return null;
        }
    }
}
