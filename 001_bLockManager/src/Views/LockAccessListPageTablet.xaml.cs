/*
 * Code-behind for a tablet content page whose layout comes entirely from its compiled XAML.
 */
using bLockManager.Data;
using bLockManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LockAccessListPageTablet : ContentPage
    {
        public LockAccessListPageTablet()
        {
            // Builds the controls declared in the paired XAML; without this call the page shows
            // nothing.
            InitializeComponent();
        }
    }
}
