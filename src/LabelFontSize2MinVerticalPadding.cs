/*
 * Turns a label's font size into negative top and bottom padding, trimming space above and below
 * the text in proportion to the size.
 */
using System;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class LabelFontSize2MinVerticalPadding : IValueConverter
    {
        public object Convert(object value,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Example: size 20 gives Thickness(0, -5.8, 0, -5); the value must be a boxed double.
            return new Thickness(0, -1 * ((double)value * 0.29), 0, -1 * ((double)value * 0.25));
        }

        public object ConvertBack(object value,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
