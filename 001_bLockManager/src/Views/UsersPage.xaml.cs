/*
 * Code-behind for a compiled XAML page that builds its view and preselects the picker's first
 * entry.
 */
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersPage : ContentPage
    {
        public UsersPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns the named picker field from the XAML.
            picker.SelectedIndex = 0;

        }
    }
}
