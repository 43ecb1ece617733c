/*
 * Picks one of three "|"-separated parameter texts by two flags: the first when values[0] is true,
 * the second when only values[1] is true, else the third.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class ValuesTrueIndex2ParamTextInIndex : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Null input returns bool false rather than text, as does any exception below,
                // such as a parameter with too few parts.
                if (values == null || values.Any(v => v == null))
                    return false;
                
                if((bool)values[0])//SMS
                    return parameter.ToString().Split('|')[0];

                // Example: parameter "A|B|C" with values false, true gives "B".
                if ((bool)values[1])//EMAIL
                    return parameter.ToString().Split('|')[1];

                return parameter.ToString().Split('|')[2];//SOCIAL
            }
            catch (Exception) { }
            return false;
        }

        public object[] ConvertBack(object value,  Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
