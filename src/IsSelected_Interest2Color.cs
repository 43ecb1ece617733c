/*
 * Colors an item from its selected flag (values[0]), an interest level (values[1], a double
 * expected between 0 and 1) and an optional third flag. Selected items get red, or magenta when
 * the flag is true, with interest as opacity; others get an opaque gray that darkens as interest
 * rises.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class IsSelected_Interest2Color : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool IgnoreColor = false;
            var returnColor = Color.Black;

            // Black is the fallback when the array or any element is null.
            if (values == null || values.Any(v => v == null))
                return returnColor;

            bool IsSelected = (bool)values[0];
            double Interest = (double)values[1];
            if (values.Count() > 2)
                IgnoreColor = (bool)values[2];

            if (IsSelected)
            {
                returnColor = (!IgnoreColor)
                    ? Color.FromRgba(255, 0, 0, (int)(Interest * 255))
                    : Color.FromRgba(255, 0, 255, (int)(Interest * 255));
            }
            else
            {
                // Example: interest 0.25 gives (int)(0.75*255)=191, hex "BF", so "#ffBFBFBF"; the
                // leading ff is full alpha in the #AARRGGBB form.
                var colorNumber = ((int)((1 - Interest) * 255)).ToString("X2");
                returnColor = Color.FromHex("#ff" + colorNumber + colorNumber + colorNumber);
            }
            return returnColor;
        }

        public object[] ConvertBack(object value,  Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
