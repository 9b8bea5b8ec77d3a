/*
 * Paints a stack layout with a left-to-right two-color gradient and repaints it whenever either
 * color property changes. Both properties share one change handler, which builds a new brush from
 * the current values of both colors.
 */
using Xamarin.Forms;

namespace GalriRex.CustomControls
{
    /// <summary>
    /// A StackLayout painted with a horizontal gradient from StartColor to EndColor.
    /// </summary>
    public class GradientColorStack : StackLayout
    {
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(
            nameof(StartColor), typeof(Color), typeof(GradientColorStack), Color.Default, propertyChanged: OnColorChanged);

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(
            nameof(EndColor), typeof(Color), typeof(GradientColorStack), Color.Default, propertyChanged: OnColorChanged);

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var stack = (GradientColorStack)bindable;
            // Stops at offsets 0 and 1 on a line from (0,0) to (1,0) spread the gradient across
            // the full width. No brush is set until one of the colors changes from its default.
            stack.Background = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(stack.StartColor, 0),
                new GradientStop(stack.EndColor, 1)
            }, new Point(0, 0), new Point(1, 0));
        }
    }
}
