/*
 * Code-behind of the access-right add page; its constructor only loads the compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessRightAdd : ContentPage
    {
        public AccessRightAdd()
        {
            InitializeComponent();
        }
    }
}
