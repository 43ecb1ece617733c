/*
 * Builds, in code, the item templates for tag chips and country rows. Each method returns a
 * DataTemplate whose factory runs for every item it creates, so each item gets its own controls
 * and bindings. The country template binds the item's text beside a converted value fetched
 * through a static resource, and defines visual states so the row and its name change colour when
 * the item is selected.
 */
#pragma warning disable RCS1036

using Multilingual;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SomeoneLikeMe
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Each tag is a fixed-height rounded chip; the 20 height with 3 padding leaves 14 for the
        /// text, so the font is small enough to fit it.
        /// </summary>
        private DataTemplate CreateTagTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    FontSize = 10,
                    TextColor = Color.Green,
                    BackgroundColor = Color.Pink
                };
                // The "." path binds to the item itself, so each tag item is shown as its own
                // text.
                label.SetBinding(Label.TextProperty, ".");

                // CornerRadius 10 is half the 20 height, so the chip's short ends come out as full
                // semicircles.
                return new Frame
                {
                    MinimumHeightRequest = 20,
                    HeightRequest = 20,
                    CornerRadius = 10,
                    BorderColor = Color.Green,
                    BackgroundColor = Color.White,
                    Margin = new Thickness(0),
                    Padding = new Thickness(3, 3),
                    Content = label
                };
            });
        }

        private DataTemplate CreateCountryTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // The group and state names must be "CommonStates", "Normal" and "Selected" for
                // the framework to apply them; here only the Selected state sets anything, turning
                // the grid yellow.
                VisualStateManager.SetVisualStateGroups(grid, new VisualStateGroupList
                {
                    new VisualStateGroup
                    {
                        Name = "CommonStates",
                        States =
                        {
                            new VisualState { Name = "Normal" },
                            new VisualState
                            {
                                Name = "Selected",
                                Setters =
                                {
                                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Yellow }
                                }
                            }
                        }
                    }
                });

                // The transparent stack lets the grid's Selected background show through behind
                // both labels.
                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.Transparent
                };

                var nameLabel = new Label { FontSize = 16 };
                nameLabel.SetBinding(Label.TextProperty, ".");
                // The grid's setters reach only the grid, so the name label carries its own
                // states: black on transparent when Normal, green on yellow when Selected.
                VisualStateManager.SetVisualStateGroups(nameLabel, new VisualStateGroupList
                {
                    new VisualStateGroup
                    {
                        Name = "CommonStates",
                        States =
                        {
                            new VisualState
                            {
                                Name = "Normal",
                                Setters =
                                {
                                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent }
                                }
                            },
                            new VisualState
                            {
                                Name = "Selected",
                                Setters =
                                {
                                    new Setter { Property = Label.TextColorProperty, Value = Color.Green },
                                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Yellow }
                                }
                            }
                        }
                    }
                });
                stack.Children.Add(nameLabel);

                var countLabel = new Label { FontSize = 16 };
                // The converter is looked up under the key "CounryName2EachGenderNum" every time
                // the factory runs, and it receives the whole item because the path is "."; its
                // output becomes this label's text.
                countLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)FindStaticResource("CounryName2EachGenderNum")));
                stack.Children.Add(countLabel);

                // The grid is the element returned as the item's root, so the states attached to
                // it follow the item's selection.
                grid.Children.Add(stack);
                return grid;
            });
        }
    }
}
