using System;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
	public partial class MainPage : ContentPage
	{
		private sealed partial class TagLabelTemplate {
			internal object LoadDataTemplate ()
			{
				CustomLabel label = new CustomLabel ();
				label.Margin = new Thickness (0);
				// These values are parsed from invariant strings, the same way XAML attribute text
				// is converted.
				label.FontAttributes = (FontAttributes) new FontAttributesConverter ().ConvertFromInvariantString ("Bold");
				label.VerticalOptions = LayoutOptions.Center;
				label.HorizontalOptions = LayoutOptions.Center;
				label.VerticalTextAlignment = (TextAlignment) new TextAlignmentConverter ().ConvertFromInvariantString ("Center");
				label.CharacterSpacing = 0;

				var bindingBase2 = (new Binding () { Path = "Name" });
				label.SetBinding (Label.TextProperty, bindingBase2);

				var bindingBase5 = (new Binding () {
					Mode = BindingMode.TwoWay,
					Path = "TagLinesSpacing"
				});
				label.SetBinding (CustomLabel.LineSpacingProperty, bindingBase5);

				// One TagLinebreakAndTextAlignment value drives three properties: line break mode,
				// max lines and horizontal alignment, each through its own converter.
				var bindingBase = (new Binding () {
					Path = "TagLinebreakAndTextAlignment",
					Converter = (IValueConverter) FindResource ("TagLinebreakAndTextAlignment2LineBreakMode")
				});
				label.SetBinding (Label.LineBreakModeProperty, bindingBase);

				var bindingBase3 = (new Binding () {
					Path = "TagLinebreakAndTextAlignment",
					Converter = (IValueConverter) FindResource ("TagLinebreakAndTextAlignment2LabelMaxLines")
				});
				label.SetBinding (Label.MaxLinesProperty, bindingBase3);

				var bindingBase4 = (new Binding () {
					Path = "TagLinebreakAndTextAlignment",
					Converter = (IValueConverter) FindResource ("TagLinebreakAndTextAlignment2HorizontalTextAlignment")
				});
				label.SetBinding (Label.HorizontalTextAlignmentProperty, bindingBase4);

				var bindingBase7 = (new Binding () {
					Path = "TagWidth",
					Mode = BindingMode.OneWayToSource
				});
				// OneWayToSource only writes the laid-out width back into TagWidth and never reads
				// it. The requested width comes separately from TagBreakWidth, so the measured
				// width and the requested width can differ.
				label.SetBinding (VisualElement.WidthProperty, bindingBase7);

				var bindingBase8 = (new Binding () {
					Path = "TagBreakWidth",
					Mode = BindingMode.OneWay
				});
				label.SetBinding (VisualElement.WidthRequestProperty, bindingBase8);

				var bindingBase9 = (new Binding () {
					Source = RelativeBindingSource.Self,
					Path = "FontSize",
					Converter = (IValueConverter) FindResource ("LabelFontSize2MinVerticalPadding")
				});
				// This binds to the label itself, so the padding follows the label's own FontSize.
				// When the Power binding below changes the size, the padding is recomputed too.
				label.SetBinding (Label.PaddingProperty, bindingBase9);

				var bindingBase10 = (new Binding () {
					Path = "OffsetFromCenterXY",
					Converter = (IValueConverter) FindResource ("CommaSepArgs2IntByParamIndex"),
					ConverterParameter = "0"
				});
				// The same OffsetFromCenterXY text feeds both offsets. The parameter picks the
				// comma-separated part: "0" gives X here and "1" gives Y below.
				label.SetBinding (VisualElement.TranslationXProperty, bindingBase10);

				var bindingBase11 = (new Binding () {
					Path = "OffsetFromCenterXY",
					Converter = (IValueConverter) FindResource ("CommaSepArgs2IntByParamIndex"),
					ConverterParameter = "1"
				});
				label.SetBinding (VisualElement.TranslationYProperty, bindingBase11);

				var bindingBase6 = (new Binding () { Path = "Power" });
				label.SetBinding (Label.FontSizeProperty, bindingBase6);

				// Every size change of each tag is reported to the page's handler.
				label.SizeChanged += root.Tag_SizeChanged;

				var backgroundBinding = new MultiBinding () {
					Converter = (IMultiValueConverter) FindResource ("LikeIsSelectedAndIsMy2BackgroundColor")
				};
				backgroundBinding.Bindings.Add (new Binding () { Path = "Name" });
				// The selected name for the background is read from the nearest Grid ancestor. The
				// text colour reads it from the ContentPage, so both ancestors' contexts must
				// expose SelectedLike.
				backgroundBinding.Bindings.Add (new Binding () {
					Source = new RelativeBindingSource (RelativeBindingSourceMode.FindAncestor, typeof (Grid)),
					Path = "BindingContext.SelectedLike.Name"
				});
				backgroundBinding.Bindings.Add (new Binding () { Path = "IsMyLike" });
				label.SetBinding (VisualElement.BackgroundColorProperty, backgroundBinding);

				var bindingBase20 = new MultiBinding () {
					Converter = (IMultiValueConverter) FindResource ("SelectedLikeName_LikeInterest2Color")
				};
				bindingBase20.Bindings.Add (new Binding () { Path = "Name" });
				bindingBase20.Bindings.Add (new Binding () { Path = "Interest" });
				bindingBase20.Bindings.Add (new Binding () {
					Source = new RelativeBindingSource (RelativeBindingSourceMode.FindAncestor, typeof (ContentPage)),
					Path = "BindingContext.SelectedLike.Name"
				});
				bindingBase20.Bindings.Add (new Binding () { Path = "IsMyLike" });
				bindingBase20.Bindings.Add (new Binding () {
					Source = new RelativeBindingSource (RelativeBindingSourceMode.FindAncestor, typeof (ContentPage)),
					Path = "BindingContext.Likes.Values"
				});
				label.SetBinding (Label.TextColorProperty, bindingBase20);

				return label;
			}

			/// <summary>
			/// Looks in the parent chain first, in order, and the first match wins. It falls back
			/// to application resources and returns null when the key is found nowhere.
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
