/*
 * Part of the UsersPage Xamarin.Forms content page, whose XAML is compiled at build time because
 * of the XamlCompilation attribute; this part adds only a parameterless constructor.
 */
using bLockManager.Data;
using bLockManager.Data.Runtime;
using bLockManager.Interop;
using bLockManager.Interop.Client;
using bLockManager.Interop.Data;
using bLockManager.Interop.Updates;
using bLockManager.ViewModels;
using Essentials.Interfaces;
using GalnerelLock.Library.Cloud;
using Microsoft.AspNetCore.SignalR.Client;
using Prism.Navigation;
using Prism.Plugin.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersPage : ContentPage
    {
        /// <summary>
        /// Creating the page runs the ContentPage base constructor, then this empty body.
        /// </summary>
        public UsersPage()
        {
        }
    }
}
