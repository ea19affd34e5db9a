/*
 * Code-behind for a Xamarin.Forms page that only builds its XAML-defined layout.
 */
using Xamarin.Forms;

namespace bLockManager.Views
{
    public partial class UserAccessRightsDetails : ContentPage
    {
        public UserAccessRightsDetails()
        {
            InitializeComponent();
        }
    }
}
