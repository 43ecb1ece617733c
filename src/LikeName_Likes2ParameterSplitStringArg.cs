/*
 * Returns the first part of a "|"-separated parameter when a Like named values[0] is in the
 * collection values[1], and the second part otherwise; a null array or element returns null.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class LikeName_Likes2ParameterSplitStringArg : IMultiValueConverter
    {
        public object Convert(object[] values,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //values[0]=>CurrentLike.Name
            if (values == null || values.Any(v => v == null))
                return null;
            var returnValue = parameter.ToString().Split('|');

            string sLikeName = values[0].ToString();
            // values[1] must be an ObservableCollection<Like>; anything else becomes null through
            // as, and the lookup below then throws.
            ObservableCollection<Like> vc = values[1] as ObservableCollection<Like>;

            // Names compare with ordinal, case-sensitive string equality.
            Like foundLike = vc.FirstOrDefault(s => s.Name == sLikeName);

            return foundLike == null ? returnValue[1] : returnValue[0];
        }

        public object[] ConvertBack(object value,  Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
