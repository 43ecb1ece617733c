using Xamarin.Forms;

namespace SomeoneLikeMe
{
    /// <summary>
    /// A label whose line spacing can be bound; the tag template binds it to the like's
    /// TagLinesSpacing.
    /// </summary>
    public class CustomLabel : Label
    {
        public static readonly BindableProperty LineSpacingProperty =
            BindableProperty.Create(nameof(LineSpacing), typeof(double), typeof(CustomLabel), 1d);

        public double LineSpacing
        {
            get { return (double)GetValue(LineSpacingProperty); }
            set { SetValue(LineSpacingProperty, value); }
        }
    }
}
