/*
 * Decides visibility from a selected name (values[0]) and entry text (values[1]), with the
 * parameter choosing the rule "new", "upd" or "del". Blank means null, empty or whitespace only
 * after trimming; any other parameter gives false.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    class EntryText_SelLikeName2IsVisible : IMultiValueConverter
    {
        public object Convert(object[] values,  Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Lower-casing makes the mode match case-insensitively, so "NEW" acts like "new".
            switch (parameter.ToString().ToLower())
            {
                case "new":
                    // In "new" mode false comes from both values blank or from an empty or null
                    // selected name; the entry text alone may be blank, and the cast needs
                    // values[0] to be a string.
                    if (values == null || values.All(v => string.IsNullOrEmpty(v?.ToString().Trim())) || (string)values[0] == "" || values[0] == null)
                        return false;
                    string SelectedLikeName=values[0]?.ToString();
                    string EntryText = values[1]?.ToString();
                    return SelectedLikeName != EntryText ? true : false;
                case "upd":
                    // Update needs both values non-blank and different, e.g. selected "Cats" with
                    // entry "Dogs" gives true.
                    if (values == null || values.Any(v => string.IsNullOrEmpty(v?.ToString().Trim())))
                        return false;
                    string SelectedLikeName1 = values[0].ToString();
                    string EntryText1 = values[1].ToString();
                    return SelectedLikeName1 != EntryText1 ? true : false;
                case "del":
                    // Delete is the reverse: true only when both are non-blank and the entry
                    // exactly equals the selected name, case included.
                    if (values == null || values.Any(v => string.IsNullOrEmpty(v?.ToString().Trim())))
                        return false;
                    string SelectedLikeName2 = values[0].ToString();
                    string EntryText2 = values[1].ToString();
                    return SelectedLikeName2 == EntryText2 ? true : false;
            }
            return false;
        }

        public object[] ConvertBack(object value,  Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
