/*
 * Forwards list selections on the users page to the page's view model, passing it the user it
 * currently holds as selected.
 */
using Prism;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using bLockManager.ViewModels;
using Prism.Navigation;

namespace bLockManager.Views
{
    public partial class UsersPage : ContentPage
    {
        /// <summary>
        /// Ignores e and uses the view model's own SelectedUser; BindingContext must be a
        /// UsersPageViewModel or the cast throws.
        /// </summary>
        private void OnSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((UsersPageViewModel)BindingContext).UserSelected(((UsersPageViewModel)BindingContext).SelectedUser);
        }
    }
}
