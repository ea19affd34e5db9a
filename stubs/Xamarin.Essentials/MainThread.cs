// Stand-in for Xamarin.Essentials.MainThread (the served package throws off-device): hands the
// action on to Xamarin.Forms, whose main-thread queue the host provides.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }
}
