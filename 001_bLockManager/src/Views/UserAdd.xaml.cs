/*
 * Backs a Xamarin.Forms page whose layout is defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    public partial class UserAdd : ContentPage
    {
        public UserAdd()
        {
            // Loads the XAML-declared controls into this page.
            InitializeComponent();
        }
    }
}
