/*
 * Stores a corner radius as an attached property. The first time the radius changes on a view,
 * adds a routing effect that the platform resolves to its own corner-rounding effect.
 */
using System.Linq;
using Xamarin.Forms;

namespace GalriRex.CustomControls
{
    /// <summary>
    /// Attached CornerRadius that rounds a view's corners through the platform's effect.
    /// </summary>
    public static class RoundCornersEffect
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached(
            "CornerRadius", typeof(int), typeof(RoundCornersEffect), 0, propertyChanged: OnCornerRadiusChanged);

        public static int GetCornerRadius(BindableObject view) => (int)view.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject view, int value) => view.SetValue(CornerRadiusProperty, value);

        static void OnCornerRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The check keeps one effect per view however often the radius changes. On Android the
            // effect reads the radius only when it is attached.
            if (bindable is View view && !view.Effects.OfType<RoundCornersRoutingEffect>().Any())
                view.Effects.Add(new RoundCornersRoutingEffect());
        }

        class RoundCornersRoutingEffect : RoutingEffect
        {
            public RoundCornersRoutingEffect() : base("GalriRex.RoundCornersEffect") { }
        }
    }
}
