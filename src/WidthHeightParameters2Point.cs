/*
 * Builds a Point from a bound width and height and an "x,y" parameter: a part starting with '-' or
 * '+' is an offset from width or height, any other part an absolute coordinate.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    /// <summary>
    /// Converts multiple double values (such as width and height) and parameter(like this -5,100 like parameter).
    /// parameter text format= txtp.WidthRequest.ToString() + "," + txtp.HeightRequest.ToString()
    /// </summary>
    class WidthHeightParameters2Point : IMultiValueConverter
    {
        public object Convert(object[] values,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or -1, an unlaid-out size, returns the origin.
            if (values == null || values.Any(v => v == null || double.Parse(v.ToString()) == -1))
                return new Point();

            double width = (double)values[0];
            double height = (double)values[1];
            
            string[] x_y = parameter.ToString().Split(',');

            // Example: width 200, height 80 and "-5,100" give (195, 100); "+10,-20" gives (210,
            // 60). Only the first character decides, so " -5" with a leading space is absolute -5.
            return new Point(
                x_y[0][0] == '-' || x_y[0][0] == '+'
                ? width + double.Parse(x_y[0])
                : double.Parse(x_y[0]),

                x_y[1][0] == '-' || x_y[1][0] == '+'
                ? height + double.Parse(x_y[1])
                : double.Parse(x_y[1])
                );
            
        }

        public object[] ConvertBack(object value,  Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
