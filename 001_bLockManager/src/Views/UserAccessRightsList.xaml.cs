/*
 * Xamarin.Forms page whose constructor only builds the layout declared in its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace bLockManager.Views
{
    public partial class UserAccessRightsList : ContentPage
    {
        public UserAccessRightsList()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
