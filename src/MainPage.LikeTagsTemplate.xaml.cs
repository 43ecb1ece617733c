/*
 * Builds a data template for a rounded, black-bordered white card that lists an item's like tags,
 * with one child view per entry of the item's Likes.Values, each rendered through the
 * TagDataTemplate resource. That template is looked up first in the page's resources, then in the
 * application's.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SomeoneLikeMe
{
    public partial class MainPage : ContentPage
    {
        private DataTemplate CreateLikeTagsTemplate()
        {
            // The factory runs once per templated item, so each item gets its own view tree.
            return new DataTemplate(() =>
            {
                var grd1 = new Grid
                {
                    StyleId = "grd1",
                    RowSpacing = 0d
                };

                var frame = new Frame
                {
                    BorderColor = Color.Black,
                    CornerRadius = 10f,
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d),
                    AnchorX = 0d,
                    AnchorY = 0d,
                    BackgroundColor = Color.White,
                    InputTransparent = true,
                    CascadeInputTransparent = true
                };
                // Added first, so the frame sits beneath grdTagsParent in the same cell.
                grd1.Children.Add(frame);

                var grdTagsParent = new Grid
                {
                    StyleId = "grdTagsParent",
                    Padding = new Thickness(0d),
                    Margin = new Thickness(0d),
                    BackgroundColor = Color.Transparent,
                    InputTransparent = true,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // The path resolves against each templated item's BindingContext.
                grdTagsParent.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Likes.Values", BindingMode.OneWay));
                // If neither resource dictionary has the key, null is set as the item template.
                grdTagsParent.SetValue(BindableLayout.ItemTemplateProperty, FindStaticResource("TagDataTemplate"));
                grd1.Children.Add(grdTagsParent);

                return grd1;
            });
        }

        private object FindStaticResource(string key)
        {
            // Page resources win over application resources when both define the key.
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
