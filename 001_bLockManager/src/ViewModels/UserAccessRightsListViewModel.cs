/*
 * Holds the synchronization service as a public property and turns the choice of a LockBarrelData
 * into navigation to "UserAccessRightsDetails", passing the barrel object itself, so the details
 * page needs no further lookup.
 */
using bLockManager.Data;
using bLockManager.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace bLockManager.ViewModels
{
    /// <summary>
    /// Lists the signed-in user's own lock barrels, taken from the synchronization service's
    /// offline data.
    /// </summary>
    public class UserAccessRightsListViewModel : ViewModelBase
    {
        public ISynchronizationService synchronizationService { get; }

        public DelegateCommand<LockBarrelData> SelectAccessRight { get; }

        public UserAccessRightsListViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            ISynchronizationService synchronizationService)
                : base(navigationService, dialogService)
        {
            this.synchronizationService = synchronizationService;
            SelectAccessRight = new DelegateCommand<LockBarrelData>(SelectCmd);
        }

        private async void SelectCmd(LockBarrelData lockBarrel)
        {
            var parameters = new NavigationParameters();
            // The key must match the "LockBarrel" read in
            // UserAccessRightsDetailsViewModel.OnNavigatedTo.
            parameters.Add("LockBarrel", lockBarrel);
            await NavigationService.NavigateAsync("UserAccessRightsDetails", parameters);
        }
    }
}
