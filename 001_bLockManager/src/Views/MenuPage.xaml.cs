/*
 * Flyout page code-behind whose constructor only loads its XAML.
 */
using Xamarin.Forms;

namespace bLockManager.Views
{
    public partial class MenuPage : FlyoutPage
    {
        public MenuPage()
        {
            InitializeComponent();
        }
    }
}
