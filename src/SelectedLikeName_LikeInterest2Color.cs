/*
 * Text color for a like from its name, interest, the selected name, an ownership flag and a
 * dictionary value collection of Like, read from values[0] to values[4]. Owned likes get red with
 * interest as opacity when selected, else a gray that darkens with interest; likes not owned turn
 * orange when the collection holds their name and stay black otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class SelectedLikeName_LikeInterest2Color : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var returnColor = Color.Black;

                // A null element gives black; a null array throws in the inner Any and ends in the
                // catch, returning null.
                if (values == null || values.Any(v => v == null))
                {
                    if (values.Any(v => v != null))
                        return Color.Black;

                    return Color.Black;
                }
                string ThisLikeName = (string)values[0];
                double Interest = (double)values[1];
                string SelectedLikeName = (string)values[2];
                bool IsMy = (bool)values[3];


                // values[4] must be exactly this collection type, or the cast throws and null is
                // returned.
                Dictionary<string, Like>.ValueCollection vc = (Dictionary<string, Like>.ValueCollection)values[4];


                bool IsSelected = (ThisLikeName == SelectedLikeName) ? true : false;
                
                if(IsMy)
                {
                    if (IsSelected)
                        returnColor = Color.FromRgba(255, 0, 0, (int)(Interest * 255));
                    else
                    {
                        // Example: interest 0.6 gives (int)(0.4*255)=102, hex "66", so
                        // "#ff666666".
                        var colorNumber = ((int)((1 - Interest) * 255)).ToString("X2");
                        returnColor = Color.FromHex("#ff" + colorNumber + colorNumber + colorNumber);
                    }
                }

                if (!IsMy && vc.Any(l => ThisLikeName == l.Name))
                    returnColor = Color.Orange;

                return returnColor;
            }
            catch (Exception) { }
            return null;
        }

        public object[] ConvertBack(object value,  Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
