/*
 * Returns true when a bound value counts as missing: null, an empty list of one of the checked
 * element types, an empty ObservableCollection of Like, or a value whose text is empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class InvalidValue2IsVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null) return true;
                if (value is IList<object>) return (value as IList<object>).Count == 0 ? true : false;
                if (value is List<object>) return (value as List<object>).Count == 0 ? true : false;
                if (value is IList<string>) return (value as IList<string>).Count == 0 ? true : false;
                if (value is List<string>) return (value as List<string>).Count == 0 ? true : false;
                // Generic variance does not make this collection an IList<object>, so it needs its
                // own check.
                if (value is ObservableCollection<Like>) return (value as ObservableCollection<Like>).Count == 0 ? true : false;
                // Anything else is judged by its text: "" gives true, "abc" or 0 gives false.
                return value.ToString() == "" ? true : false;
            }
            catch (Exception) { }
            // If a check or ToString throws, the value is treated as missing and true is returned.
            return true;
        }

        public object ConvertBack(object value,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
