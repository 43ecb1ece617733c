/*
 * Background for an item from its name (values[0]), the selected name (values[1]) and an ownership
 * flag (values[2]): translucent red with alpha 0x30 only when the names match and the flag is
 * true, otherwise Transparent.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class LikeIsSelectedAndIsMy2BackgroundColor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                bool ThisIsMy = true;
                var returnColor = Color.Transparent;

                // Any null element returns Transparent; a null array makes the inner Any throw,
                // which the catch turns into null.
                if (values == null || values.Any(v => v == null))
                {
                    if (values.Any(v => v != null))
                        return returnColor;

                    return returnColor;
                }
                string ThisLikeName = (string)values[0];
                string SelectedLikeName = (string)values[1];
                ThisIsMy = (bool)values[2];

                if (ThisLikeName == SelectedLikeName)
                {
                    returnColor = (ThisIsMy) ? Color.FromHex("#30ff0000") : Color.Transparent;
                }
                else
                {
                    returnColor = Color.Transparent;
                }

                return returnColor;
            }
            catch (Exception) { }
            // Null is also the result when a value has the wrong type and a cast throws.
            return null;
        }

        public object[] ConvertBack(object value,  Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
