/*
 * View model for an account page. It takes the signed-in user and the synchronized access data
 * from the synchronization service and shows a count of lock barrels across the user's offline
 * access rights. Its commands open an organisation dialog or navigate to the settings,
 * access-rights and roles pages. The count is recomputed each time the page is navigated to, so it
 * reflects what the service holds at that moment. Each command is created on first read and then
 * reused.
 */
using System;
using System.Linq;
using Prism.Navigation;
using Prism.Services;
using DraneTra.ClientLibrary.API.v0;
using bLockManager.Interfaces;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccess;
using Prism.Commands;
using System.Linq.Expressions;
using Prism.Services.Dialogs;
using System.Runtime.CompilerServices;

namespace bLockManager.ViewModels
{
    public class AccountPageViewModel : ViewModelBase
    {
        private readonly IUsersApi usersApi;
        public ICurrentUser currentUser { get; set; }
        public ISynchronizationService synchronizationService { get; set; }

        private IDialogService PopupDialogService;

        private string numberOfRights;
        public string NumberOfRights
        {
            get { return numberOfRights; }
            set { SetProperty(ref numberOfRights, value); }
        }

        private DelegateCommand _aboutOrgaCommand;
        public DelegateCommand AboutOrgaCommand => _aboutOrgaCommand ?? (_aboutOrgaCommand = new DelegateCommand(ExecuteAboutOrgaCommand));

        private DelegateCommand showUserRoles;
        public DelegateCommand ShowUserRoles => showUserRoles ?? (showUserRoles = new DelegateCommand(ExecuteShowUserRolesCommand));

        private DelegateCommand showAccessRights;
        public DelegateCommand ShowAccessRights => showAccessRights ?? (showAccessRights = new DelegateCommand(ExecuteShowAccessRightsCommand));

        private DelegateCommand showSettings;
        public DelegateCommand ShowSettings => showSettings ?? (showSettings = new DelegateCommand(ExecuteShowSettingsCommand));

        public AccountPageViewModel(INavigationService navigationService, IPageDialogService dialogService,
            IUsersApi usersApi, ISynchronizationService synchronizationService,
            IDialogService popupDialogService)
            : base(navigationService, dialogService)
        {
            // The current user is read from the service before the null check below, so a null
            // service raises this generic exception rather than ArgumentNullException.
            currentUser = synchronizationService?.currentUser ?? throw new System.Exception("View model requires connected user");
            this.usersApi = usersApi ?? throw new ArgumentNullException(nameof(usersApi));
            this.synchronizationService = synchronizationService ?? throw new ArgumentNullException(nameof(synchronizationService));
            // This service is not null-checked, so a missing dialog service only shows up when
            // AboutOrgaCommand runs.
            this.PopupDialogService = popupDialogService;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Kept as a string for display, and refreshed on every navigation to the page.
            NumberOfRights = GetNumberOfRights().ToString();
        }

        public void ExecuteAboutOrgaCommand()
        {
            PopupDialogService.ShowDialog("AboutOrganisation");
        }

        public async void ExecuteShowSettingsCommand()
        {
            await NavigationService.NavigateAsync("SettingsPage");
        }

        public async void ExecuteShowAccessRightsCommand()
        {
            await NavigationService.NavigateAsync("UserAccessRightsList");
        }

        public async void ExecuteShowUserRolesCommand()
        {
            await NavigationService.NavigateAsync("UserRolesList");
        }

        public int GetNumberOfRights()
        {
            // This adds up the barrel counts of every access right. For example, two rights with 3
            // and 2 barrels give 5.
            int barrelCount = 0;

            // Any exception, such as a null list or a null barrel collection, is swallowed. The
            // total reached before the failure is returned, which is 0 if the failure comes first.
            try
            {
                foreach(OfflineAccessLockDto accessRight in synchronizationService.UserAccessRights)
                {
                    barrelCount += accessRight.LockBarrels.Count();
                }
            } catch 
            {
            }

            return barrelCount;
        }
    }
}
