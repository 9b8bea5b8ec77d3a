/*
 * Resolves the shared RoundCornersEffect name to an Android effect that clips the native view to a
 * rounded-rectangle outline.
 */
using Android.Graphics;
using Android.Views;
using GalriRex.CustomControls;
using GalriRex.Droid.AndroidServices;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("GalriRex")]
[assembly: ExportEffect(typeof(RoundCornersEffectDroid), nameof(RoundCornersEffect))]
namespace GalriRex.Droid.AndroidServices
{
    /// <summary>
    /// Rounds its view's outline by the RoundCornersEffect.CornerRadius of the element.
    /// </summary>
    public class RoundCornersEffectDroid : PlatformEffect
    {
        protected override void OnAttached()
        {
            // Control is null for layouts, so the container view is rounded instead.
            var view = Control ?? Container;
            // The radius is read only here, so a later change takes effect only when the effect is
            // attached again.
            view.OutlineProvider = new CornerOutlineProvider(RoundCornersEffect.GetCornerRadius(Element));
            view.ClipToOutline = true;
        }

        protected override void OnDetached()
        {
            var view = Control ?? Container;
            view.OutlineProvider = null;
            view.ClipToOutline = false;
        }

        class CornerOutlineProvider : ViewOutlineProvider
        {
            readonly int _radius;

            public CornerOutlineProvider(int radius)
            {
                _radius = radius;
            }

            public override void GetOutline(Android.Views.View view, Outline outline)
            {
                // The radius is in pixels: on a 200 by 100 view, a radius of 10 rounds each corner
                // by 10 pixels.
                outline.SetRoundRect(0, 0, view.Width, view.Height, _radius);
            }
        }
    }
}
