/*
 * Gives the side menu one command per destination page, plus a logout command. Every command
 * except the map and logout entries navigates to a fixed path under MenuPage and NavigationPage.
 * The lock access command picks its page by device idiom. Logout runs the static LogoutAsync,
 * which tears down the signed-in user and synchronization before returning to the authentication
 * page. Other code in the assembly can call LogoutAsync without a MenuPageViewModel instance.
 */
using bLockManager.Interfaces;
using DraneTra.ClientLibrary.API.v0;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace bLockManager.ViewModels
{
    public class MenuPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Both services are used only by logout; the navigation handlers use NavigationService
        /// from the base class.
        /// </summary>
        ISynchronizationService synchronizationService;
        IAuthenticationApi authenticationApi;

        /// <summary>
        /// Bound by the menu page; the constructor wires each command to one private handler.
        /// </summary>
        public DelegateCommand NavDashboard { get; set; }
        public DelegateCommand NavRoles { get; set; }
        public DelegateCommand NavHistory { get; set; }
        public DelegateCommand NavSettings { get; set; }
        public DelegateCommand NavAccount { get; set; }
        public DelegateCommand NavUsers { get; set; }
        public DelegateCommand NavLocks { get; set; }
        public DelegateCommand NavMap { get; set; }
        public DelegateCommand NavEvents { get; set; }
        public DelegateCommand NavAccessRights { get; set; }
        public DelegateCommand NavLockAccess { get; set; }
        public DelegateCommand NavLockAccess2 { get; set; }
        public DelegateCommand NavLockAccess3 { get; set; }

        public DelegateCommand Logout { get; set; }

        /// <summary>
        /// Commands are created before the services are stored, but handlers read the fields only
        /// when they run, so this order has no effect.
        /// </summary>
        public MenuPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IAuthenticationApi authenticationApi, ISynchronizationService synchronizationService) : base(navigationService, dialogService)
        {
            NavRoles = new DelegateCommand(NavRolesCmd);
            NavHistory = new DelegateCommand(NavHistoryCmd);
            NavSettings = new DelegateCommand(NavSettingsCmd);
            NavDashboard = new DelegateCommand(NavDashboardCmd);
            NavAccount = new DelegateCommand(NavAccountCmd);
            NavUsers = new DelegateCommand(NavUsersCmd);
            NavLocks = new DelegateCommand(NavLocksCmd);
            NavMap = new DelegateCommand(NavMapCmd);
            NavEvents = new DelegateCommand(NavEventsCmd);
            NavAccessRights = new DelegateCommand(NavAccessRightsCmd);
            NavLockAccess = new DelegateCommand(NavLockAccessCmd);
            NavLockAccess2 = new DelegateCommand(NavLockAccessCmd2);
            NavLockAccess3 = new DelegateCommand(NavLockAccessCmd3);
            Logout= new DelegateCommand(LogoutCmd);
            this.synchronizationService = synchronizationService;
            this.authenticationApi = authenticationApi;
        }

        /// <summary>
        /// Handlers are async void because DelegateCommand takes a plain Action, so Execute returns
        /// before the navigation finishes.
        /// </summary>
        private async void NavRolesCmd()
        {
            // The path chains MenuPage, a NavigationPage and the target, so the target is shown
            // inside a navigation page under the menu.
            await NavigationService.NavigateAsync("MenuPage/NavigationPage/RolesPage");
        }

        private async void NavDashboardCmd()
        {
            await NavigationService.NavigateAsync("MenuPage/NavigationPage/Dashboard");
        }
        private async void NavHistoryCmd()
        {
            await NavigationService.NavigateAsync("MenuPage/NavigationPage/HistoryPage");
        }

        private async void NavSettingsCmd()
        {
            await NavigationService.NavigateAsync("MenuPage/NavigationPage/SettingsPage");
        }

        private async void NavAccountCmd()
        {
            await NavigationService.NavigateAsync("MenuPage/NavigationPage/AccountPage");
        }

        private async void NavUsersCmd()
        {
            await NavigationService.NavigateAsync("MenuPage/NavigationPage/UsersPage");
        }

        private async void NavLocksCmd()
        {
            await NavigationService.NavigateAsync("MenuPage/NavigationPage/LocksPage");
        }
       
        private async void NavMapCmd()
        {
        }

        private async void NavEventsCmd()
        {
            await NavigationService.NavigateAsync("MenuPage/NavigationPage/EventsPage");
        }

        /// <summary>
        /// Only phones get the phone list; any other idiom, such as tablet or desktop, gets the
        /// tablet layout.
        /// </summary>
        private async void NavLockAccessCmd()
        {
            if (Device.Idiom == TargetIdiom.Phone)
                await NavigationService.NavigateAsync("MenuPage/NavigationPage/LockAccessListPage");
            else
                await NavigationService.NavigateAsync("MenuPage/NavigationPage/LockAccessListPageTablet");
        }

        /// <summary>
        /// Opens a tablet layout on every idiom, with no phone check.
        /// </summary>
        private async void NavLockAccessCmd2()
        {
            await NavigationService.NavigateAsync("MenuPage/NavigationPage/LockAccessListPageTablet1");
        }

        private async void NavLockAccessCmd3()
        {
            await NavigationService.NavigateAsync("MenuPage/NavigationPage/LockAccessListPageTablet2");
        }

        private async void NavAccessRightsCmd()
        {
            await NavigationService.NavigateAsync("MenuPage/NavigationPage/AccessRightsPage");
        }

        /// <summary>
        /// Passes this instance's services to the shared static logout.
        /// </summary>
        private async void LogoutCmd()
        {
            await LogoutAsync(synchronizationService, authenticationApi, NavigationService);
        }

        /// <summary>
        /// Takes every dependency as a parameter, so it needs no view model instance.
        /// </summary>
        internal static async Task LogoutAsync(ISynchronizationService synchronizationService, IAuthenticationApi authenticationApi, INavigationService NavigationService)
        {
            // The null-conditional makes this a no-op when nobody is signed in; the user is
            // cleared before synchronization stops.
            synchronizationService.currentUser?.CancelAll();
            synchronizationService.currentUser = null;
            await synchronizationService.StopAsync();
            // Tokens are cleared only after StopAsync has completed.
            authenticationApi.ClearTokens();
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Logout", true);
            // The leading slash makes Prism navigate absolutely and replace the whole stack, so
            // Back cannot return to the menu; the Logout parameter tells the authentication page
            // how it was reached.
            await NavigationService.NavigateAsync("/AuthenticationPage", parameters);
        }
    }
}
