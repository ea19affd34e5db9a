/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRolesList : ContentPage
    {
        public UserRolesList()
        {
            // Builds the controls declared in the XAML; without it the page stays empty.
            InitializeComponent();
        }
    }
}
