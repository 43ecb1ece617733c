using System;
using System.Globalization;
using System.Resources;
using Xamarin.Forms.Xaml;

namespace Multilingual
{
    /// <summary>
    /// Gives Text's entry in the app's string resources for the current culture, or Text itself
    /// where there is none.
    /// </summary>
    public class TranslateExtension : IMarkupExtension
    {
        static readonly ResourceManager AppResources = new ResourceManager("SomeoneLikeMe.AppResources", typeof(TranslateExtension).Assembly);

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                return AppResources.GetString(Text, CultureInfo.CurrentUICulture) ?? Text;
            }
            catch (MissingManifestResourceException)
            {
                return Text;
            }
        }
    }
}
