/*
 * Builds data templates that show each bound item as bold green text inside a rounded,
 * green-bordered frame. Both public-facing factory methods return a new, identical template from
 * the shared builder. The label text comes from a converter found by key, searched first in the
 * page's resources and then in the application's.
 */
using Firebase;
using Multilingual;
using MyUserControls;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TouchTracking;
using Xamarin.Forms.Xaml.Diagnostics;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;

namespace SomeoneLikeMe
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Resource key looked up by FindConverter; it must match the key the converter is
        /// registered under.
        /// </summary>
        private const string UserCountConverterKey = "CoutntryOrCity2TextWithNumOfNomOfUsers";

        private DataTemplate CreateFirstUserCountTemplate()
        {
            return CreateUserCountTemplate();
        }

        private DataTemplate CreateSecondUserCountTemplate()
        {
            return CreateUserCountTemplate();
        }

        private DataTemplate CreateUserCountTemplate()
        {
            return new DataTemplate(() =>
            {
                var userCountLabel = new Label
                {
                    TextColor = Color.Green,
                    FontSize = 20,
                    Margin = new Thickness(0),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent
                };
                // Binding path "." binds the whole item. The converter gets parameter "1". If no
                // converter is found, the item is shown as plain text.
                userCountLabel.SetBinding(Label.TextProperty,
                    new Binding(".", converter: FindConverter(UserCountConverterKey), converterParameter: "1"));

                return new Frame
                {
                    BorderColor = Color.Green,
                    Padding = new Thickness(5, 0),
                    CornerRadius = 10f,
                    HorizontalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Content = userCountLabel
                };
            });
        }

        private IValueConverter FindConverter(string key)
        {
            // Page resources win over application resources. The `as` cast yields null when the
            // key holds something other than a converter.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value as IValueConverter;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;

            // The key was found in neither resource dictionary, so the binding runs without a
            // converter.
            return null;
        }
    }
}
