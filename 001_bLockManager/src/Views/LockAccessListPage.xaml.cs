/*
 * Code-behind for a Xamarin.Forms page whose constructor only builds the layout compiled from its
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LockAccessListPage : ContentPage
    {
        public LockAccessListPage()
        {
            InitializeComponent();
        }
    }
}
