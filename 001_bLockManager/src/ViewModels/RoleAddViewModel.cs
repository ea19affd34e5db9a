using bLockManager.Data;
using bLockManager.Interfaces;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using Constants = DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO.OrganisationRoles;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace bLockManager.ViewModels
{
    /// <summary>
    /// View model for creating a new organisation role. Loads the selectable privileges once per
    /// visit and posts the name, description and selected privilege ids in a single request.
    /// </summary>
    public class RoleAddViewModel : ViewModelBase
    {
        public ICurrentUser currentUser { get; set; }

        private readonly IOrganisationRolesApi organisationRolesApi;
        private CancellationTokenSource cancellationTokenSource;
        private bool isRefreshing;
        private bool isSavingChanges;
        private bool isFixedSystemRole;

        private string name = "";
        private string description = "";

        public ObservableCollection<SelectablePrivilegeInfo> Privileges { get; } = new ObservableCollection<SelectablePrivilegeInfo>();
        
        public ObservableCollection<SelectablePrivilegeInfo> CurrentPrivileges { get; } = new ObservableCollection<SelectablePrivilegeInfo>();

        /// <summary>
        /// Indicates if the view model has data refresh in process
        /// </summary>
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                // IsBusy is derived from this flag, so the change is raised for IsBusy as well.
                // Otherwise bindings to IsBusy would not update when a refresh starts or ends.
                SetProperty(ref isRefreshing, value, () =>
                {
                    RaisePropertyChanged(nameof(IsBusy));
                });
            }
        }

        /// <summary>
        /// Indicates if the view model has a data save process in process
        /// </summary>
        public bool IsSavingChanges
        {
            get { return isSavingChanges; }
            set
            {
                // Saving also feeds IsBusy, so IsBusy is re-raised here for the same reason as for
                // IsRefreshing.
                SetProperty(ref isSavingChanges, value, () =>
                {
                    RaisePropertyChanged(nameof(IsBusy));
                });
            }

        }

        /// <summary>
        /// Indicates if the view model is in busy state, e.g. an async operation is in progress.
        /// </summary>
        public bool IsBusy { get { return IsRefreshing || IsSavingChanges; } }

        /// <summary>
        /// This property has no setter and is never assigned in this class, so it keeps its default
        /// of false and CanEdit stays false.
        /// </summary>
        public bool HasEditPrivilege { get; }

        public bool CanEdit { get { return HasEditPrivilege && !IsFixedSystemRole; } }

        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        public bool IsFixedSystemRole
        {
            get { return isFixedSystemRole; }
            set
            {
                // CanEdit depends on this flag, so a change to the fixed system role state must
                // also notify CanEdit.
                SetProperty(ref isFixedSystemRole, value, () =>
                {
                    RaisePropertyChanged(nameof(CanEdit));
                });
            }
        }

        /// <summary>
        /// The height in pixels of the roles list, when its currently displayed.
        /// </summary>
        public int RolesHeight
        {
            get { return rolesHeight; }
            set { SetProperty(ref rolesHeight, value); }
        }

        /// <summary>
        /// The height in pixels of the list of all available privileges.
        /// </summary>
        public int TotalRolesHeight
        {
            get => totalRolesHeight;
            set => SetProperty(ref totalRolesHeight, value);
        }

        /// <summary>
        /// The command that handles the acceptance of the new organisation role.
        /// </summary>
        private DelegateCommand _createCommand;
        public DelegateCommand CreateCommand => _createCommand ?? (_createCommand = new DelegateCommand(ExecuteCreateCommand));

        /// <summary>
        /// The action that handles the rejection of the new organisation role.
        /// </summary>
        private DelegateCommand _abortCommand;
        public DelegateCommand AbortCommand => _abortCommand ?? (_abortCommand = new DelegateCommand(ExecuteAbortCommand));

        public DelegateCommand<SelectablePrivilegeInfo> SelectRole { get; }

        /// <summary>
        /// Each list row is 40 pixels high. The same factor is used when the heights are recomputed
        /// from the privilege count.
        /// </summary>
        private int rolesHeight = 40;
        private int totalRolesHeight = 40;


        public RoleAddViewModel(INavigationService navigationService, IPageDialogService dialogService, IOrganisationRolesApi organisationRolesApi, ISynchronizationService synchronizationService) : base(navigationService, dialogService)
        {
            // A connected user is required because every request is scoped to the user's
            // organisation id. Construction fails if the synchronization service or its user is
            // missing.
            currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");

            this.organisationRolesApi = organisationRolesApi ?? throw new ArgumentNullException(nameof(organisationRolesApi));

            SelectRole = new DelegateCommand<SelectablePrivilegeInfo>(SelectCmd);
        }

        /// <summary>
        /// Executes the select command
        /// </summary>
        /// <param name="privilege">Privilege</param>
        private void SelectCmd(SelectablePrivilegeInfo privilege)
        {
            // Selecting a privilege toggles it, so tapping the same row twice leaves it
            // unselected. A null argument would throw here.
            privilege.IsSelected = !privilege.IsSelected;
        }

        /// <summary>
        /// The action that handles the rejection of an new organisation role
        /// </summary>
        public async void ExecuteAbortCommand()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// This method is called as soon as the view model is cleaned up for garbage collection. You must
        /// implement this method to cancel any ongoing operation or event subscription to avoid leakage.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                // Errors while clearing are swallowed so that Destroy never throws during page
                // teardown.
                ClearFields();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Executed when the page get navigated to.
        /// </summary>
        /// <param name="parameters">Navigation parameters</param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            await RefreshDataAsync();
        }

        /// <summary>
        /// Executed when the page get navigated from.
        /// </summary>
        /// <param name="parameters">Naviagation parameters</param>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {

            // Leaving the page empties the privilege list. The next visit then fetches it again,
            // because CreatePrivilegeSelectionAsync only loads when the list is empty.
            ClearFields();
        }

        private async Task<bool> CreatePrivilegeSelectionAsync()
        {
            // The privileges are already loaded, so the request is skipped. This relies on
            // ClearFields having emptied the list when the page was left.
            if (Privileges.Count > 0)
            {
                return true;
            }

            // This request is made without the cancellation token, so it cannot be cancelled
            // through cancellationTokenSource.
            var privilegeResponse = await organisationRolesApi.GetPrivilegesAsync();
            if (!privilegeResponse.Succeeded)
            {
                if (privilegeResponse.RequestError == RequestError.Forbidden)
                {
                    // The user account might be part of a group with no privileges at all and no outside group memberships,
                    // or the current organisation/user is blocked from usage of this feature. In both cases, the API endpoints
                    // will responde with an HTTP 403 error.
                    await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                }

                // The caller ignores this false result. On failure the list simply stays empty
                // after the user has been alerted.
                return false;
            }

            foreach (var privilege in privilegeResponse.Data)
            {
                Privileges.Add(new SelectablePrivilegeInfo(privilege));
            }

            // The list height is 40 pixels per privilege. For example, 5 privileges give 200
            // pixels, and an empty response gives 0.
            TotalRolesHeight = 40 * Privileges.Count;

            return true;
        }

        /// <summary>
        /// Performs asynchronous data refresh.
        /// </summary>
        private async Task RefreshDataAsync()
        {
            // A refresh is ignored while another refresh or a save is running, so that two
            // requests never overlap.
            if (IsBusy)
            {
                return;
            }

            IsRefreshing = true;
            cancellationTokenSource = new CancellationTokenSource();
            try
            {
                await CreatePrivilegeSelectionAsync();
            }
            catch (TaskCanceledException)
            {
                // The request will be cancelled by the corresponding cancellation token, when it takes too long.
                // This might also happen because we navigate to a new page, though - so make sure not to show any
                // kind of network or internet error in such cases.
            }
            finally
            {
                // The source is dropped but not cancelled or disposed. The token is only used to
                // end requests that take too long.
                cancellationTokenSource = null;
                IsRefreshing = false;
            }
        }

        private void TrimInputFields()
        {
            Name = Name.SecureTrim();
            Description = Description.SecureTrim();
        }

        /// <summary>
        /// The command that handles the acceptance of the new organisation role.
        /// </summary>
        protected async void ExecuteCreateCommand()
        {
            // A create command that arrives while a refresh or save is running is dropped, which
            // prevents the role from being created twice by repeated taps.
            if (IsBusy)
            {
                return;
            }

            IsSavingChanges = true;
            cancellationTokenSource = new CancellationTokenSource();
            try
            {
                TrimInputFields();

                var createOrganisationRoleDto = new AddOrganisationRoleDto
                {
                    Name = Name,
                    Description = Description,
                    Privileges = Privileges.Where(x => x.IsSelected).Select(x => (Constants.Privilege)x.Id)
                };

                var result = await organisationRolesApi.AddOrganisationRoleAsync(currentUser.OrganisationId, createOrganisationRoleDto, cancellationTokenSource.Token);
                // This turns a cancellation that arrived after the response into a
                // TaskCanceledException, so a result from a cancelled request is not shown.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                if (result.Succeeded)
                {
                    await DialogService.DisplayAlertAsync("Success", "The role was created successfully.", "OK");
                    // The page is left only after the user has dismissed the success alert.
                    await NavigationService.GoBackAsync();
                    return;
                }

                var message = $"An error occurred during the request";
                try
                {
                    // If the error text cannot be built or comes back blank, the generic message
                    // is kept instead.
                    message = Configuration.GetErrorMessage(result);
                    if (String.IsNullOrWhiteSpace(message))
                    {
                        message = $"An error occurred during the request";
                    }
                }
                catch
                {

                }

                // A 403 response gets the access-denied text rather than the server's error
                // message.
                if (result.RequestError == RequestError.Forbidden)
                {
                    // The user account might be part of a group with no privileges at all and no outside group memberships,
                    // or the current organisation/user is blocked from usage of this feature. In both cases, the API endpoints
                    // will responde with an HTTP 403 error.
                    await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Error", message, "OK");
                }

                return;
            }
            catch (TaskCanceledException)
            {
                // The request might get cancelled by the corresponding cancellation token, when it takes too long.
            }
            finally
            {
                cancellationTokenSource = null;
                IsSavingChanges = false;
            }
        }

        private void ClearFields()
        {
            // Name and description are reset to empty strings rather than null, so later trimming
            // and binding always see a string.
            Name = "";
            Description = "";

            Privileges.Clear();
            CurrentPrivileges.Clear();
        }
    
    }
}
