/*
 * Checks three pages that the app does not open at start: the gradient page's stack brush, the
 * dark theme's corner radius and the rounded indicator layout. All checks run inside the phone's
 * Invoke on a signed-in phone.
 */
using System.Linq;
using Outline = Android.Graphics.Outline;
using GalriRex.CustomControls;
using GalriRex.Styles;
using GalriRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace GalriRex.Tests
{
    public class ControlTests
    {
        [Fact]
        public void PagesNoStartOpensLoadAndTheirControlsWork()
        {
            using var phone = TestPhone.SignedIn();
            phone.Phone.Invoke(() =>
            {
                // Descendants walks the page's whole element tree, and Single also asserts that
                // there is exactly one gradient stack.
                var stack = ((IElementController)new GradientColorPage()).Descendants().OfType<GradientColorStack>().Single();
                var brush = Assert.IsType<LinearGradientBrush>(stack.Background);
                Assert.Equal((Color.FromHex("#0B396A"), Color.FromHex("#1160AD")), (brush.GradientStops[0].Color, brush.GradientStops[1].Color));
                Assert.Equal((new Point(0, 0), new Point(1, 0)), (brush.StartPoint, brush.EndPoint));

                Assert.Equal(16, new DarkTheme()["largeCornerRadius"]);

                var page = new CustomActivityIndicatorPage1();
                // A renderer is created first so the layout has an Android view whose outline can
                // be read.
                Platform.CreateRendererWithContext(page, phone.Phone.Activity);
                var rounded = ((IElementController)page).Descendants().OfType<StackLayout>().Single();
                var view = (ElementView)((IElementController)rounded).EffectControlProvider;
                var outline = new Outline();
                view.OutlineProvider.GetOutline(view, outline);
                Assert.True(view.ClipToOutline);
                // The clip radius equals the theme's largeCornerRadius of 16.
                Assert.Equal(16, outline.Radius);
            });
        }
    }
}
