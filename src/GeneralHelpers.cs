/*
 * Holds XAML binding converters for list labels, e-mail validation, summed values and body-mass
 * index. The country/city label counts matches in FirebaseDBHelper.AllPersons on every conversion.
 * The BMI converter builds its text by calling the BMI-meaning converter directly. All of them
 * work one way only, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class CoutntryOrCity2TextWithNumOfNomOfUsers : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any failure falls to the "-" return below, including a null parameter, whose
            // ToString throws.
            try
            {
                if (value == null)
                    return ("--");
                string sCountryOrCitiName = value.ToString();
                int count = 0;
                string text = sCountryOrCitiName;
                // Parameter "0" counts people whose selected countries contain the name, and "1"
                // counts selected cities; any other parameter leaves the count at 0.
                if (parameter.ToString() == "0")
                    count = FirebaseDBHelper.AllPersons.Count(p => p.SelectedCountries.Contains(sCountryOrCitiName));
                if (parameter.ToString() == "1")
                    count = FirebaseDBHelper.AllPersons.Count(p => p.SelectedCities.Contains(sCountryOrCitiName));
                // The count is appended only when someone matched, e.g. "France" with 3 matches
                // gives "France{3}", while 0 matches shows the bare name.
                if (count > 0)
                    text = text + "{" + count.ToString() + "}";
                return (text);
            }
            catch (Exception)
            {
            }
            return ("-");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class NotValidEmail2IsVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result is the visibility of an error view, so it is true when the address is
            // invalid, including when it is empty or null.
            return !IsValid(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private bool IsValid(string emailaddress)
        {
            try
            {
                if (string.IsNullOrEmpty(emailaddress))
                    return false;
                // The MailAddress constructor throws on a malformed address, and the result is
                // discarded because only the throw matters.
                new MailAddress(emailaddress);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    class AgrMultiValues : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or -1 in any slot marks a missing value and makes the whole sum the "-1"
            // text, and every value must also parse as a number.
            if (values == null || values.Any(v => v == null || double.Parse(v.ToString()) == -1))
            {
                return "-1";
            }
            // Converted, not unboxed, so an int adds up as a double does.
            return values.Sum(v => System.Convert.ToDouble(v));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    #region DisplayMatches
    class HeightWeight2Bmi : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Same missing-value rule as the summing converter, so an unknown height or weight
            // shows "-1".
            if (values == null || Array.Exists(values, v => v == null || double.Parse(v.ToString()) == -1))
            {
                return "-1";
            }
            // Slot 0 is height in centimetres and slot 1 is weight, and both must be boxed ints
            // for these casts.
            int cm = (int)values[0];

            // E.g. 180 cm and 81 give 81 / 1.8² = 25.0, which prints as "25 (Overweight)" because
            // 25 is not below the Normal limit.
            double bmi = Math.Round((int)values[1] / Math.Pow(cm / 100d, 2), 1);
            return bmi.ToString() + " (" + new Bmi2MeaningText().Convert(bmi, targetType, parameter, culture).ToString() + ")";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class Bmi2MeaningText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each limit is exclusive, so a value exactly on a boundary such as 18.5 or 30 falls
            // into the higher band.
            double bmi= double.Parse(value.ToString());

            if(bmi<18.5)
                return ("Underweight");
            if (bmi < 25)
                return ("Normal");
            if (bmi < 30)
                return ("Overweight");
            if (bmi < 35)
                return ("Obese");
            return ("Extremly Obese");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    #endregion
}
