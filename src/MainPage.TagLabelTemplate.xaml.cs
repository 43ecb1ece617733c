/*
 * Builds the visual for one tag as a CustomLabel whose properties are all data-bound to the tag
 * item in its BindingContext. Several values feed more than one property: one
 * line-break-and-alignment value drives three label properties through converters, and one offset
 * value drives both translations. Background and text colour also read the selected like from
 * ancestor elements. Every converter is looked up by key through FindResource, which searches
 * parentValues before the application resources.
 */
using System;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
	public partial class MainPage : ContentPage
	{
		private sealed partial class TagLabelTemplate {
			/// <summary>
			/// Each call returns a new, unshared label, so every tag gets its own set of bindings.
			/// </summary>
			internal object LoadDataTemplate ()
			{
				CustomLabel label = new CustomLabel ();
				label.Margin = new Thickness (0);
				label.FontAttributes = FontAttributes.Bold;
				label.VerticalOptions = LayoutOptions.Center;
				label.HorizontalOptions = LayoutOptions.Center;
				label.VerticalTextAlignment = TextAlignment.Center;
				label.CharacterSpacing = 0;

				label.SetBinding (Label.TextProperty, new Binding () { Path = "Name" });

				label.SetBinding (CustomLabel.LineSpacingProperty, new Binding () {
					Mode = BindingMode.TwoWay,
					Path = "TagLinesSpacing"
				});

				// This binding and the next two read the same source value and differ only in
				// converter, so the value decides line breaking, max lines and text alignment
				// together.
				label.SetBinding (Label.LineBreakModeProperty, new Binding () {
					Path = "TagLinebreakAndTextAlignment",
					Converter = (IValueConverter) FindResource ("TagLinebreakAndTextAlignment2LineBreakMode")
				});

				label.SetBinding (Label.MaxLinesProperty, new Binding () {
					Path = "TagLinebreakAndTextAlignment",
					Converter = (IValueConverter) FindResource ("TagLinebreakAndTextAlignment2LabelMaxLines")
				});

				label.SetBinding (Label.HorizontalTextAlignmentProperty, new Binding () {
					Path = "TagLinebreakAndTextAlignment",
					Converter = (IValueConverter) FindResource ("TagLinebreakAndTextAlignment2HorizontalTextAlignment")
				});

				// OneWayToSource writes the measured width back to TagWidth, while WidthRequest on
				// the next binding reads TagBreakWidth.
				label.SetBinding (VisualElement.WidthProperty, new Binding () {
					Path = "TagWidth",
					Mode = BindingMode.OneWayToSource
				});

				label.SetBinding (VisualElement.WidthRequestProperty, new Binding () {
					Path = "TagBreakWidth",
					Mode = BindingMode.OneWay
				});

				// Bound to the label itself, so padding follows the FontSize set from Power below.
				label.SetBinding (Label.PaddingProperty, new Binding () {
					Source = RelativeBindingSource.Self,
					Path = "FontSize",
					Converter = (IValueConverter) FindResource ("LabelFontSize2MinVerticalPadding")
				});

				// Both translations use the same source string; parameter "0" selects the X value
				// here and "1" selects Y below.
				label.SetBinding (VisualElement.TranslationXProperty, new Binding () {
					Path = "OffsetFromCenterXY",
					Converter = (IValueConverter) FindResource ("CommaSepArgs2IntByParamIndex"),
					ConverterParameter = "0"
				});

				label.SetBinding (VisualElement.TranslationYProperty, new Binding () {
					Path = "OffsetFromCenterXY",
					Converter = (IValueConverter) FindResource ("CommaSepArgs2IntByParamIndex"),
					ConverterParameter = "1"
				});

				label.SetBinding (Label.FontSizeProperty, new Binding () { Path = "Power" });

				// Size changes are handled by root's Tag_SizeChanged, not inside the template.
				label.SizeChanged += root.Tag_SizeChanged;

				var backgroundBinding = new MultiBinding () {
					Converter = (IMultiValueConverter) FindResource ("LikeIsSelectedAndIsMy2BackgroundColor")
				};
				backgroundBinding.Bindings.Add (new Binding () { Path = "Name" });
				// The selected like is read from the nearest ancestor Grid, whereas the text
				// colour bindings below use the nearest ContentPage.
				backgroundBinding.Bindings.Add (new Binding () {
					Source = new RelativeBindingSource (RelativeBindingSourceMode.FindAncestor, typeof (Grid)),
					Path = "BindingContext.SelectedLike.Name"
				});
				backgroundBinding.Bindings.Add (new Binding () { Path = "IsMyLike" });
				label.SetBinding (VisualElement.BackgroundColorProperty, backgroundBinding);

				var textColorBinding = new MultiBinding () {
					Converter = (IMultiValueConverter) FindResource ("SelectedLikeName_LikeInterest2Color")
				};
				textColorBinding.Bindings.Add (new Binding () { Path = "Name" });
				textColorBinding.Bindings.Add (new Binding () { Path = "Interest" });
				textColorBinding.Bindings.Add (new Binding () {
					Source = new RelativeBindingSource (RelativeBindingSourceMode.FindAncestor, typeof (ContentPage)),
					Path = "BindingContext.SelectedLike.Name"
				});
				textColorBinding.Bindings.Add (new Binding () { Path = "IsMyLike" });
				textColorBinding.Bindings.Add (new Binding () {
					Source = new RelativeBindingSource (RelativeBindingSourceMode.FindAncestor, typeof (ContentPage)),
					Path = "BindingContext.Likes.Values"
				});
				label.SetBinding (Label.TextColorProperty, textColorBinding);

				return label;
			}

			/// <summary>
			/// Checks each entry of parentValues in order, accepting a VisualElement's Resources or
			/// a ResourceDictionary, and returns the first match. Otherwise it falls back to the
			/// application resources. A missing key returns null, and the casts at the call sites
			/// then leave the binding without a converter.
			/// </summary>
			object FindResource (string key)
			{
				foreach (var parent in parentValues) {
					object value;
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out value))
						return value;
					if (parent is ResourceDictionary dictionary && dictionary.TryGetValue (key, out value))
						return value;
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue (key, out var appValue))
					return appValue;
				return null;
			}
		}
	}
}
