/*
 * Wraps a single bound value in a new one-element list so it can feed an ItemsSource.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    /// <summary>
    /// CollewctionView ItemsSource'a tek bir item ile birşey barsetmek için kullanılır
    /// </summary>
    class SingleDataContext2ListItemsSource_ForDataTemplateUse2 : IValueConverter
    {
        /// <summary>
        /// Static, so every instance shares it; each Convert replaces it, and it only holds the
        /// list last returned.
        /// </summary>
        static private List<object> LstItemsSource=null;
        public object Convert(object value,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value still yields a list with one null element.
            LstItemsSource = new List<object>() { (object)value };
            return LstItemsSource;
        }

        public object ConvertBack(object value,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
