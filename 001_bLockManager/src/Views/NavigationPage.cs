namespace bLockManager.Views
{
    /// <summary>
    /// The navigation page the app's URIs name ("NavigationPage/..."): the pages after it in a URI
    /// are stacked in it.
    /// </summary>
    public class NavigationPage : Xamarin.Forms.NavigationPage
    {
    }
}
