/*
 * Adds bound doubles; if the array or any element is null, or any element equals -1, it returns
 * the int 0 instead.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class Numbers2Sum : IMultiValueConverter
    {
        public object Convert(object[] values,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Any(v => v == null) || values.Any(v => (double)v == -1))
                return 0;

            // Example: 10.0 and 20.5 give 30.5; boxed ints fail the double cast and throw.
            return values.Sum(v => (double)v);
        }

        public object[] ConvertBack(object value,  Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
