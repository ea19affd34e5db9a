/*
 * A Xamarin.Forms page whose constructor loads the layout declared in its XAML.
 */
using Xamarin.Forms;

namespace bLockManager.Views
{
    public partial class TestPage : ContentPage
    {
        public TestPage()
        {
            InitializeComponent();
        }
    }
}
