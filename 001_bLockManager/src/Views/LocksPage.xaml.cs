using Newtonsoft.Json.Linq;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    public partial class LocksPage : ContentPage
    {
    }
}
