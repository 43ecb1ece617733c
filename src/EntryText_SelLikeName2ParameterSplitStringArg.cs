/*
 * Returns the first part of a "|"-separated parameter when the entry text matches the selected
 * name, else the second; a null array or element picks the second part.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class EntryText_SelLikeName2ParameterSplitStringArg : IMultiValueConverter
    {
        public object Convert(object[] values,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var arrParameter = parameter.ToString().Split('|');

                if (values == null || values.Any(v => v == null))
                    return arrParameter[1];
                // Only the selected name is upper-cased, so "cats" matches entry "CATS" but not
                // entry "cats".
                string SelectedLikeName = values[0].ToString().ToUpper();
                string EntryText = values[1].ToString();
                return SelectedLikeName == EntryText ? arrParameter[0] : arrParameter[1];
            }
            catch (Exception) { }
            // Any exception, such as a null parameter or a missing second part when it is needed,
            // ends here with "Gray".
            return "Gray";
        }

        public object[] ConvertBack(object value,  Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
