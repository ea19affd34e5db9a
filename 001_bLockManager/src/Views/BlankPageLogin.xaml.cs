/*
 * A Xamarin.Forms content page whose constructor only builds the layout from its XAML markup.
 */
namespace bLockManager.Views{
    public partial class BlankPageLogin : global::Xamarin.Forms.ContentPage {
        public BlankPageLogin() {
            this.InitializeComponent();
        }
    }
}
