/*
 * Multi-binding converter that ORs its bound booleans: a null array or any null element gives
 * false, otherwise true when at least one value is true.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class Any2Bool : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Any(v => v == null))
                return false;
            
            // Every element must be a boxed bool, or the cast throws.
            return values.Any(v => (bool)v);
        }

        public object[] ConvertBack(object value,  Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
