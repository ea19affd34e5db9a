/*
 * Locks this page's screen orientation each time it appears, chosen by device idiom; other idioms
 * such as desktop or TV are left unchanged.
 */
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    public partial class AuthenticationPage : ContentPage
    {
        public AuthenticationPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                try
                {
                    CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.PortraitFlipped);
                }
                catch
                {
                    // Any exception from the flipped-portrait lock, whatever its cause, falls back
                    // to landscape, and an exception thrown here is not caught.
                    CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);
                }
            }

            if (Device.Idiom == TargetIdiom.Phone)
            {
                CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            }
        }

    }
}
