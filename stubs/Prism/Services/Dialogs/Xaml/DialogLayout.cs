// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: the layout
// hints a dialog's root view carries (width and height as a share of the screen, closing on a tap
// beside it). They are only stored; the host may read them from the dialog page's Content.
using Xamarin.Forms;

namespace Prism.Services.Dialogs.Xaml
{
    public static class DialogLayout
    {
        public static readonly BindableProperty RelativeWidthRequestProperty =
            BindableProperty.CreateAttached("RelativeWidthRequest", typeof(double?), typeof(DialogLayout), null);

        public static readonly BindableProperty RelativeHeightRequestProperty =
            BindableProperty.CreateAttached("RelativeHeightRequest", typeof(double?), typeof(DialogLayout), null);

        public static readonly BindableProperty CloseOnBackgroundTappedProperty =
            BindableProperty.CreateAttached("CloseOnBackgroundTapped", typeof(bool?), typeof(DialogLayout), null);

        public static double? GetRelativeWidthRequest(BindableObject view) => (double?)view.GetValue(RelativeWidthRequestProperty);

        public static void SetRelativeWidthRequest(BindableObject view, double? value) => view.SetValue(RelativeWidthRequestProperty, value);

        public static double? GetRelativeHeightRequest(BindableObject view) => (double?)view.GetValue(RelativeHeightRequestProperty);

        public static void SetRelativeHeightRequest(BindableObject view, double? value) => view.SetValue(RelativeHeightRequestProperty, value);

        public static bool? GetCloseOnBackgroundTapped(BindableObject view) => (bool?)view.GetValue(CloseOnBackgroundTappedProperty);

        public static void SetCloseOnBackgroundTapped(BindableObject view, bool? value) => view.SetValue(CloseOnBackgroundTappedProperty, value);
    }
}
