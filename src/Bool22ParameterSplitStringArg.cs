/*
 * Picks one of two texts from a "|"-separated converter parameter by a bool: true returns the
 * first part, false the second, so the parameter needs two parts.
 */
using System;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class Bool22ParameterSplitStringArg : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var arrParameter = parameter.ToString().Split('|');
            // Example: parameter "Open|Closed" with false returns "Closed".
            if (!(bool)value)
                return arrParameter[1];
            else
                return arrParameter[0];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
