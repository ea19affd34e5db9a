using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace bLockManager.Views
{
    public partial class LockAccessPage : ContentPage
    {
        
    }
}
