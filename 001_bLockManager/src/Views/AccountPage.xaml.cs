/*
 * Xamarin.Forms page code-behind whose constructor builds the page from its XAML.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace bLockManager.Views
{
    public partial class AccountPage : ContentPage
    {
        public AccountPage()
        {
            // Creates the XAML-declared elements, so it must precede any use of them.
            InitializeComponent();
        }
    }
}
