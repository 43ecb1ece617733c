/*
 * Builds Xamarin.Forms views in code for item templates: a selectable row with a bound text label,
 * and a green rounded badge whose label text comes through a value converter. The two badge
 * templates hand their stored parentValues to CreateCountBadge, which uses FindTemplateResource to
 * find that converter. Each LoadDataTemplate call returns a new view tree.
 */
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Searches the parents in array order and returns the first match, then falls back to the
        /// application resources. It returns null if the key is found nowhere, including when
        /// parents is null.
        /// </summary>
        private static object FindTemplateResource(object[] parents, string key)
        {
            object value;
            if (parents != null)
            {
                foreach (object parent in parents)
                {
                    // A VisualElement contributes its Resources and a bare ResourceDictionary is
                    // searched directly; any other parent is skipped.
                    ResourceDictionary resources = (parent as VisualElement)?.Resources ?? parent as ResourceDictionary;
                    if (resources != null && resources.TryGetValue(key, out value))
                        return value;
                }
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private static Frame CreateCountBadge(object[] parents)
        {
            Frame frame = new Frame
            {
                BorderColor = Color.Green,
                Padding = new Thickness(5d, 0d),
                CornerRadius = 10f,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            // The converter may be null when the lookup fails; the binding then passes the value
            // through unconverted.
            IValueConverter converter = FindTemplateResource(parents, "CoutntryOrCity2TextWithNumOfNomOfUsers") as IValueConverter;
            Label label = new Label
            {
                TextColor = Color.Green,
                FontSize = 20d,
                Margin = new Thickness(0d),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            // Path "." binds the label to the whole binding context, and "0" is handed to the
            // converter as its parameter.
            label.SetBinding(Label.TextProperty, new Binding(".", BindingMode.Default, converter, "0"));
            frame.Content = label;
            return frame;
        }

        private sealed partial class CityRowTemplate
        {
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid();
                VisualStateGroup gridStates = new VisualStateGroup { Name = "CommonStates" };
                // The empty Normal state matters: when the item leaves Selected, the manager moves
                // to Normal and the white background setter is removed.
                gridStates.States.Add(new VisualState { Name = "Normal" });
                VisualState gridSelected = new VisualState { Name = "Selected" };
                gridSelected.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
                gridStates.States.Add(gridSelected);
                VisualStateManager.GetVisualStateGroups(grid).Add(gridStates);

                StackLayout stack = new StackLayout { Orientation = StackOrientation.Horizontal };

                Label label = new Label { FontSize = 16d };
                label.SetBinding(Label.TextProperty, new Binding("."));
                VisualStateGroup labelStates = new VisualStateGroup { Name = "CommonStates" };
                labelStates.States.Add(new VisualState { Name = "Normal" });
                VisualState labelSelected = new VisualState { Name = "Selected" };
                // The label has its own state group, so selection recolours the text as well as
                // the grid background.
                labelSelected.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
                labelStates.States.Add(labelSelected);
                VisualStateManager.GetVisualStateGroups(label).Add(labelStates);

                stack.Children.Add(label);
                grid.Children.Add(stack);
                return grid;
            }
        }
        private sealed class CountryBadgeTemplate
        {
            internal object[] parentValues;
            internal MainPage root;
            internal object LoadDataTemplate()
            {
                // Country and city badges look the same; only their template classes differ.
                return CreateCountBadge(parentValues);
            }
        }
        private sealed class CityBadgeTemplate
        {
            internal object[] parentValues;
            internal MainPage root;
            internal object LoadDataTemplate()
            {
                return CreateCountBadge(parentValues);
            }
        }
        private sealed partial class TagLabelTemplate
        {
            internal object[] parentValues;
            internal MainPage root;
        }
    }
}
