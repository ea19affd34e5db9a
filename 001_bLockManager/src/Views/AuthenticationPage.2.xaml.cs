namespace bLockManager.Views{
    public partial class AuthenticationPage : global::Xamarin.Forms.ContentPage {
    }
}
