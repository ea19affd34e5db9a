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
    /// View model for viewing, editing and deleting one organisation role. Edit mode is entered
    /// explicitly, and fixed system roles cannot be deleted.
    /// </summary>
    public class RoleDetailsViewModel : DetailsBaseViewModel
    {
        public OrganisationRoleDto roleDto { get; set; }

        public ICurrentUser currentUser { get; set; }

        private int? roleId;

        private bool isFixedSystemRole;

        private readonly IOrganisationRolesApi organisationRolesApi;
        private CancellationTokenSource cancellationTokenSource;
        private bool isEdit;
        private bool isRefreshing;
        private bool isSavingChanges;

        private string name = "";
        private string description = "";

        public ObservableCollection<SelectablePrivilegeInfo> Privileges { get; } = new ObservableCollection<SelectablePrivilegeInfo>();

        public ObservableCollection<SelectablePrivilegeInfo> CurrentPrivileges { get; } = new ObservableCollection<SelectablePrivilegeInfo>();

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
                // A change here must also notify CanEdit, because CanEdit depends on this flag.
                SetProperty(ref isFixedSystemRole, value, () =>
                {
                    RaisePropertyChanged(nameof(CanEdit));
                });
            }
        }

        public bool IsEdit {
            get { return isEdit; }
            set {
                SetProperty(ref isEdit, value);
             }
        }

        /// <summary>
        /// Indicates if the view model has data refresh in process
        /// </summary>
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            protected set
            {
                // IsBusy is raised only when the value actually changed, because SetProperty
                // returns false for an equal value.
                if (SetProperty(ref isRefreshing, value))
                {
                    RaisePropertyChanged(nameof(IsBusy));
                }
            }
        }

        /// <summary>
        /// Indicates if the view model has a data save process in process
        /// </summary>
        public bool IsSavingChanges
        {
            get { return isSavingChanges; }
            protected set
            {
                // IsBusy is derived from this flag, so the change is raised for IsBusy as well,
                // but only on an actual change.
                if (SetProperty(ref isSavingChanges, value))
                {
                    RaisePropertyChanged(nameof(IsBusy));
                }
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
        /// Indicates if the view model is in busy state, e.g. an async operation is in progress.
        /// </summary>
        public bool IsBusy { get { return IsRefreshing || IsSavingChanges; } }

        public DelegateCommand<SelectablePrivilegeInfo> SelectRole { get; }

        /// <summary>
        /// Handles the deletion of the current organisation role.
        /// </summary>
        private DelegateCommand deleteCommand;
        public DelegateCommand DeleteCommand => deleteCommand ?? (deleteCommand = new DelegateCommand(ExecuteDeleteCommand));


        /// <summary>
        /// The action that handles the edit of the current organisation role.
        /// </summary>
        private DelegateCommand _editCommand;
        public DelegateCommand EditCommand => _editCommand ?? (_editCommand = new DelegateCommand(ExecuteEditCommand));

        /// <summary>
        /// The action that handles the rejection of an organisation role
        /// </summary>
        private DelegateCommand _abortCommand;
        public DelegateCommand AbortCommand => _abortCommand ?? (_abortCommand = new DelegateCommand(ExecuteAbortCommand));

        /// <summary>
        /// The action that handles the confirmation or acceptance of the organisation role.
        /// </summary>
        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(ExecuteSaveCommand));

        private int rolesHeight = 40;
        private int totalRolesHeight = 40;

        public RoleDetailsViewModel(INavigationService navigationService, IPageDialogService dialogService, IOrganisationRolesApi organisationRolesApi, ISynchronizationService synchronizationService) : base(navigationService, dialogService)
        {
            currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");

            this.organisationRolesApi = organisationRolesApi ?? throw new ArgumentNullException(nameof(organisationRolesApi));

            SelectRole = new DelegateCommand<SelectablePrivilegeInfo>(SelectCmd);
        }

        /// <summary>
        /// Executed when the page get navigated to.
        /// </summary>
        /// <param name="parameters">The navigation parameters.</param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // GetValue<int> yields 0 if the "roleId" parameter is missing, so roleId always has a
            // value after navigation and the role with id 0 is requested.
            roleId = parameters.GetValue<int>("roleId");
            
            await RefreshDataAsync();
        }

        /// <summary>
        /// Executes the select command
        /// </summary>
        /// <param name="privilege">Privilege</param>
        private void SelectCmd(SelectablePrivilegeInfo privilege)
        {
            privilege.IsSelected = !privilege.IsSelected;
        }

        /// <summary>
        /// The action that handles the deletion of the current organisation role.
        /// </summary>
        public async void ExecuteDeleteCommand()
        {
            if (IsBusy)
            {
                return;
            }

            if (!roleId.HasValue)
            {
                return;
            }

            // A missing user makes organisationId null, and the delete is then abandoned.
            var organisationId = currentUser?.OrganisationId;
            if (organisationId == null)
            {
                return;
            }

            // The role must be loaded and must not be a fixed system role before it can be
            // deleted. This guard only applies to delete.
            if (roleDto == null || roleDto.IsFixedSystemRole)
            {
                return;
            }

            // The delete runs only after the user confirms. It does not set IsSavingChanges, so
            // IsBusy does not block other commands while it runs.
            if (await DialogService.DisplayAlertAsync("Delete user", "Are you sure you want to delete the role?", "Yes", "No"))
            {
                var deleteResult = await organisationRolesApi.DeleteOrganisationRoleAsync(organisationId.Value, roleId.Value);
                if (deleteResult.Succeeded)
                {
                    await DialogService.DisplayAlertAsync("Success", "The role was deleted successfully.", "OK");
                    await NavigationService.GoBackAsync();
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Error", "The object could not be deleted", "OK");
                }
            }
        }

        /// <summary>
        /// The action that handles the edit and start of the edit process od current organisation role.
        /// </summary>
        public void ExecuteEditCommand()
        {
            // Edit mode requires the update privilege from the current user, not HasEditPrivilege.
            if (!currentUser.HasUpdateOrganisationRolePrivilege)
            {
                return;
            }

            // All selections are reset first and then rebuilt from the role's current privileges.
            // This discards any toggles left over from an earlier edit.
            foreach (var privilege in Privileges)
            {
                privilege.IsSelected = false;
            }

            foreach (var currentPrivilege in CurrentPrivileges)
            {
                // Matching is done by Id because CurrentPrivileges holds items from Privileges.
                // Ids that are not in the loaded list are skipped.
                var match = Privileges.FirstOrDefault(x => x.Id == currentPrivilege.Id);
                if (match != null)
                {
                    match.IsSelected = true;
                }
            }

            IsEdit = true;
        }

        /// <summary>
        /// The action that handles the rejection of the current organisation role.
        /// </summary>
        public void ExecuteAbortCommand()
        {
            IsEdit = false;
            // Leaving edit mode restores the fields and selections from the last loaded role. A
            // null roleDto clears them instead.
            UpdateFieldsFromDto(roleDto);
        }

        /// <summary>
        /// The action that handles the acceptance of the current organisation role.
        /// </summary>
        public async void ExecuteSaveCommand()
        {
            await ExecuteSaveChangesCommand();
        }

        private async Task<bool> CreatePrivilegeSelectionAsync()
        {
            // The privileges are already loaded, so the request is skipped. Nothing in this class
            // clears the list, so it is fetched once per instance.
            if (Privileges.Count > 0)
            {
                return true;
            }

            // This request does not pass the cancellation token.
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

                return false;
            }

            foreach (var privilege in privilegeResponse.Data)
            {
                Privileges.Add(new SelectablePrivilegeInfo(privilege));
            }

            // The full list height is 40 pixels per privilege. For example, 12 privileges give 480
            // pixels.
            TotalRolesHeight = 40 * Privileges.Count;

            return true;
        }

        /// <summary>
        /// Performs asynchronous data refresh.
        /// </summary>
        private async Task RefreshDataAsync()
        {
            if (IsBusy)
            {
                return;
            }

            IsRefreshing = true;
            cancellationTokenSource = new CancellationTokenSource();
            try
            {

                // Privileges must be loaded before the role, because UpdateFieldsFromDto marks
                // selections only on items that already exist in Privileges.
                await CreatePrivilegeSelectionAsync();

                if (roleId.HasValue)
                {
                    var roleResult = await organisationRolesApi.GetOrganisationRoleAsync(currentUser.OrganisationId, roleId.Value, true, cancellationTokenSource.Token);
                    // This discards a response that arrived after cancellation, so a stale role is
                    // not applied.
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    if (roleResult.Succeeded)
                    {
                        roleDto = roleResult.Data;

                        UpdateFieldsFromDto(roleDto);
                        return;
                    }

                    if (roleResult.RequestError == RequestError.Forbidden)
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
                }
            }
            catch (TaskCanceledException)
            {
                // The request will be cancelled by the corresponding cancellation token, when it takes too long.
                // This might also happen because we navigate to a new page, though - so make sure not to show any
                // kind of network or internet error in such cases.
            }
            finally
            {
                cancellationTokenSource = null;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// The action that handles the modification of the organisation role.
        /// </summary>
        protected async Task ExecuteSaveChangesCommand()
        {
            // A save is accepted only in edit mode and while no refresh or save is running.
            if (!IsEdit || IsBusy)
            {
                return;
            }

            if (!roleId.HasValue)
            {
                return;
            }

            IsSavingChanges = true;
            cancellationTokenSource = new CancellationTokenSource();
            try
            {
                TrimInputFields();

                var updateOrganisationRoleDto = new UpdateOrganisationRoleDto
                {
                    Name = Name,
                    Description = Description,
                    Privileges = Privileges.Where(x => x.IsSelected).Select(x => (Constants.Privilege)x.Id)
                };

                // The privileges sent are those checked in the edit list. Items that were not
                // toggled keep their loaded state.
                var result = await organisationRolesApi.UpdateOrganisationRoleAsync(currentUser.OrganisationId, roleId.Value, updateOrganisationRoleDto, cancellationTokenSource.Token);
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                if (result.Succeeded)
                {
                    // A successful update may come back without data. In that case the fields keep
                    // the edited values.
                    if (result.Data != null)
                    {
                        roleDto = result.Data;

                        UpdateFieldsFromDto(roleDto);
                    }

                    await DialogService.DisplayAlertAsync("Success", "The role was modified successfully.", "OK");
                    // The page is left after a successful save, so the refreshed fields are shown
                    // only briefly.
                    await NavigationService.GoBackAsync();

                    return;
                }

                var message = $"An error occurred during the request";
                try
                {
                    message = Configuration.GetErrorMessage(result);
                    if (String.IsNullOrWhiteSpace(message))
                    {
                        message = $"An error occurred during the request";
                    }
                }
                catch
                {

                }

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

        private void UpdateFieldsFromDto(OrganisationRoleDto value)
        {
            // A null role resets everything to empty or false, which is what ExecuteAbortCommand
            // relies on before any role is loaded.
            Name = value?.Name ?? "";
            Description = value?.Description ?? "";
            IsFixedSystemRole = value?.IsFixedSystemRole ?? false;

            // The current privilege list is rebuilt from scratch below, so entries from a
            // previously loaded role do not remain.
            CurrentPrivileges.Clear();

            try
            {
                // Failures in the change tracking update are swallowed so the remaining fields are
                // still applied.
                UpdateChangeTrackingData(value?.CreatedBy, value?.CreatedOnUtc, value?.UpdatedBy, value?.UpdatedOnUtc);
            }
            catch
            {

            }

            foreach (var privilege in Privileges)
            {
                if (value != null)
                {
                    // A privilege counts as selected when the role's privilege list contains the
                    // item's Id cast to the enum. This call throws if value.Privileges is null.
                    privilege.IsSelected = value.Privileges.Contains((Constants.Privilege)privilege.Id);

                    if (privilege.IsSelected)
                    {
                        CurrentPrivileges.Add(privilege);
                    }
                }
                else
                {
                    privilege.IsSelected = false;
                }
            }

            // The height covers only the role's own privileges at 40 pixels each. For example, 3
            // privileges give 120 pixels, and none give 0.
            RolesHeight = 40 * CurrentPrivileges.Count;
        }

        private void TrimInputFields()
        {
            Name = Name.SecureTrim();
            Description = Description.SecureTrim();
        }
    }
}
