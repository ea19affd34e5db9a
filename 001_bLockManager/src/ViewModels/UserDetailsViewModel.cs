/*
 * Shows one user of the current organisation and lets the current user edit, delete, re-invite or
 * request a new password for them. Navigation supplies the user id. RefreshDataAsync then loads
 * two things: the organisation's assignable roles into EditOrganisationRoles (when the current
 * user may view and set roles), and the user record itself, which UpdateFieldsFromDto copies into
 * the bindable fields. Edit seeds the role checkboxes from the loaded record and Abort restores
 * the fields from it. Save sends the fields to the API, then reloads from the reply and navigates
 * back. IsRefreshing and IsSavingChanges together form IsBusy, which stops refresh, save and
 * delete from starting while one of them runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using bLockManager.Data;
using bLockManager.Interfaces;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.Authentication;
using DraneTra.ClientLibrary.API.v0.DTO.OrganisationRoles;
using DraneTra.ClientLibrary.API.v0.DTO.Users;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace bLockManager.ViewModels
{
    public class UserDetailsViewModel : DetailsBaseViewModel
    {
        #region + Fields
        private string userName = "";
        private string firstName = "";
        private string lastName = "";
        private string email = "";
        private string companyName = "";
        private string password = "";
        private string passwordConfirmation = "";
        private bool sendInvitationEmail = true;
        /// <summary>
        /// Height of one role row; RolesHeight covers the user's assigned roles and
        /// TotalRolesHeight the full role list, each recomputed as 40 times its row count after
        /// loading.
        /// </summary>
        private int rolesHeight = 40;
        private int totalRolesHeight = 40;
        private bool isRefreshing = false;
        private bool isSavingChanges = false;

        /// <summary>
        /// Roles the loaded user holds, shown ticked; the selectable list Save reads is
        /// EditOrganisationRoles, which holds all roles of the organisation.
        /// </summary>
        public ObservableCollection<SelectableOrganisationRole> OrganisationRoles { get; } = new ObservableCollection<SelectableOrganisationRole>();
        public ObservableCollection<SelectableOrganisationRole> EditOrganisationRoles { get; } = new ObservableCollection<SelectableOrganisationRole>();
        private readonly IUsersApi usersApi;
        private readonly IOrganisationRolesApi organisationRolesApi;
        private readonly IAuthenticationApi authenticationApi;
        /// <summary>
        /// Null only before the first navigation; the delete, mail, password and save commands
        /// return early while it is null.
        /// </summary>
        private int? userId;
        /// <summary>
        /// Shared by RefreshDataAsync and ExecuteSaveChangesCommand; each replaces it when it
        /// starts and sets it back to null when it finishes.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        #endregion
        #region + Properties
        /// <summary>
        /// Last record received from the API; Edit and Abort read from it, and edits reach it only
        /// through a successful save.
        /// </summary>
        public DraneTra.ClientLibrary.API.v0.DTO.Users.UserDto userDto { get; set; }
        public ICurrentUser currentUser { get; set; }

        public int RolesHeight
        {
            get => rolesHeight;
            set => SetProperty(ref rolesHeight, value);
        }
        public int TotalRolesHeight
        {
            get => totalRolesHeight;
            set => SetProperty(ref totalRolesHeight, value);
        }

        public string UserName
        {
            get => userName;
            set => SetProperty(ref userName, value);
        }
        public string FirstName
        {
            get => firstName;
            set => SetProperty(ref firstName, value);
        }
        public string LastName
        {
            get => lastName;
            set => SetProperty(ref lastName, value);
        }
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        public string CompanyName
        {
            get => companyName;
            set => SetProperty(ref companyName, value);
        }
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }
        private bool isEdit = false;
        public bool IsEdit { get => isEdit; set => SetProperty(ref isEdit, value); }

        public string PasswordConfirmation
        {
            get => passwordConfirmation;
            set => SetProperty(ref passwordConfirmation, value);
        }
        public bool SendInvitationEmail
        {
            get => sendInvitationEmail;
            set => SetProperty(ref sendInvitationEmail, value);
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            protected set
            {
                // SetProperty returns true only on an actual change, so IsBusy is re-announced
                // only when one of its two inputs flips.
                if (SetProperty(ref isRefreshing, value))
                {
                    RaisePropertyChanged(nameof(IsBusy));
                }
            }
        }
        public bool IsSavingChanges
        {
            get => isSavingChanges;
            protected set
            {
                if (SetProperty(ref isSavingChanges, value))
                {
                    RaisePropertyChanged(nameof(IsBusy));
                }
            }
        }
        public bool IsBusy => IsRefreshing || IsSavingChanges;

        public DelegateCommand<SelectableOrganisationRole> SelectRole { get; }

        private DelegateCommand deleteCommand;
        public DelegateCommand DeleteCommand => deleteCommand ?? (deleteCommand = new DelegateCommand(ExecuteDeleteCommand));

        private DelegateCommand _editCommand;
        public DelegateCommand EditCommand => _editCommand ?? (_editCommand = new DelegateCommand(ExecuteEditCommand));

        private DelegateCommand _abortCommand;
        public DelegateCommand AbortCommand => _abortCommand ?? (_abortCommand = new DelegateCommand(ExecuteAbortCommand));

        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(ExecuteSaveCommand));

        private DelegateCommand tempPwCommand;
        public DelegateCommand TempPwCommand => tempPwCommand ?? (tempPwCommand = new DelegateCommand(ExecuteTempPwCommand));

        private DelegateCommand mailCommand;
        public DelegateCommand MailCommand => mailCommand ?? (mailCommand = new DelegateCommand(ExecuteMailCommand));

        #endregion
        #region + Ctors

        public UserDetailsViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IOrganisationRolesApi organisationRolesApi,
            IAuthenticationApi authenticationApi,
            IUsersApi usersApi,
            ISynchronizationService synchronizationService)
               : base(navigationService, dialogService)
        {
            // Construction fails without a current user, which is why later code reads currentUser
            // without null checks.
            currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");

            this.usersApi = usersApi ?? throw new ArgumentNullException(nameof(usersApi));
            this.organisationRolesApi = organisationRolesApi ?? throw new ArgumentNullException(nameof(organisationRolesApi));
            this.authenticationApi = authenticationApi;
            SelectRole = new DelegateCommand<SelectableOrganisationRole>(SelectCmd);
        }
        #endregion
        #region \ Overrides

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Read as a non-nullable int, so userId has a value after every navigation; the
            // refresh below depends on it being set first.
            userId = parameters.GetValue<int>("userId");

            await RefreshDataAsync();
        }

        private void SelectCmd(SelectableOrganisationRole role)
        {
            // Flips the checkbox state in place; Save reads the selected entries when it builds
            // the role id list.
            role.IsSelected = !role.IsSelected;
        }
        public async void ExecuteDeleteCommand()
        {
            // Refuses while a refresh or save runs, without a user id, or when the current user's
            // OrganisationId cannot be read as an int.
            if (IsBusy || !userId.HasValue || currentUser?.OrganisationId is not int organisationId)
            {
                return;
            }


            // Nothing is deleted unless the user answers Yes; answering No ends silently.
            if (await DialogService.DisplayAlertAsync("Delete user", "Are you sure you want to delete the user?", "Yes", "No"))
            {
                var response = await usersApi.DeleteUserAsync(organisationId, userId.Value);

                if (response.Succeeded)
                {
                    await DialogService.DisplayAlertAsync("Success", "The user was deleted successfully.", "OK");
                    // The shown user no longer exists, so the page closes after the success
                    // message.
                    await NavigationService.GoBackAsync();
                    return;
                }

                await DialogService.DisplayAlertAsync("Error", "The object could not be deleted", "OK");
            }
        }
        public async void ExecuteMailCommand()
        {
            // Unlike delete and save, this does not check IsBusy.
            if (!userId.HasValue
                || currentUser?.OrganisationId is not int organisationId)
            {
                return;
            }


            try
            {
                var response = await usersApi.ResendInvitationToUserAsync(organisationId, userId.Value);

                if (response.Succeeded)
                {
                    await DialogService.DisplayAlertAsync("Success", "A new invitation email has been sent.", "OK");
                    return;
                }

                await DialogService.DisplayAlertAsync("Error", "A new invitation email could not be sent.", "OK");
            }
            catch (OperationCanceledException)
            {
            }
        }
        public async void ExecuteTempPwCommand()
        {
            if (!userId.HasValue || userDto == null
                || currentUser?.OrganisationGuid is not Guid organisationGuid)
            {
                return;
            }


            try
            {
                // Uses the email of the loaded record, not the possibly edited Email field,
                // together with the organisation's Guid.
                var response = await authenticationApi.ForgotPasswordAsync(new ForgotPasswordDto { Email = userDto.Email, OrganisationGuid = organisationGuid });

                if (response.Succeeded)
                {
                    await DialogService.DisplayAlertAsync("Success", "A new password was requested.", "OK");
                    return;
                }

                await DialogService.DisplayAlertAsync("Error", "A new password could not be requested.", "OK");
            }
            catch (OperationCanceledException)
            {
            }
        }
        public void ExecuteEditCommand()
        {
            // Only users with the update privilege can enter edit mode.
            if(!currentUser.HasUpdateUserPrivilege) { return; }

            // Every checkbox is cleared first so earlier toggles do not carry over. Then each role
            // the loaded user holds is ticked by matching OrganisationRoleId to Id, and roles
            // missing from the list are skipped. Example: the user holds 2 and 5 and the list has
            // 1, 2, 3, so only 2 ends up selected.
            foreach (var role in EditOrganisationRoles)
            {
                role.IsSelected = false;
            }

            foreach (var role in userDto?.OrganisationRoles ?? new List<UserDto.OrganisationRoleDto>())
            {
                var editRole = EditOrganisationRoles.FirstOrDefault(x => x.Id == role.OrganisationRoleId);
                if (editRole != null)
                {
                    editRole.IsSelected = true;
                }
            }
            IsEdit = true;
        }

        public void ExecuteAbortCommand()
        {
            // Discards unsaved text by rewriting the fields from the last loaded record; role
            // checkboxes are reset on the next Edit instead.
            IsEdit = false;
            UpdateFieldsFromDto(userDto);
        }

        public async void ExecuteSaveCommand()
        {
            // async void wrapper so the command can await the Task-returning save.
            await ExecuteSaveChangesCommand();
        }

        protected async Task ExecuteSaveChangesCommand()
        {
            // Saving needs edit mode, no running refresh or save, and a user id.
            if (!IsEdit
                || IsBusy
                || !userId.HasValue)
            {
                return;
            }

            IsSavingChanges = true;
            cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Trims through the setters before the DTO is built, so the request and the screen
                // carry the same values.
                TrimInputFields();

                // Stays null when the current user may not both view and set roles, so no role id
                // list goes into the update.
                IEnumerable<int> organisationRoles = null;

                if (currentUser.HasViewOrganisationRolesPrivilege && currentUser.HasSetUserOrganisationRolesPrivilege)
                {
                    // Deferred query: it reads EditOrganisationRoles when enumerated, not at this
                    // line.
                    organisationRoles = EditOrganisationRoles.Where(x => x.IsSelected).Select(x => x.Id);
                }

                var updateDto = new UpdateUserDto
                {
                    Email = Email,
                    UserName = UserName,
                    FirstName = FirstName,
                    LastName = LastName,
                    OrganisationRoleIds = organisationRoles,
                    CompanyName = CompanyName
                };

                var response = await usersApi.UpdateUserAsync(currentUser.OrganisationId, userId.Value, updateDto, cancellationTokenSource.Token);
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                if (response.Succeeded)
                {
                    // The reply becomes the new loaded record, refreshing fields and role list
                    // before the page closes.
                    userDto = response.Data;
                    UpdateFieldsFromDto(userDto);
                    IsEdit = false;
                    await DialogService.DisplayAlertAsync("Success", "The user was modified successfully.", "OK");
                    await NavigationService.GoBackAsync();
                    return;
                }

                // The generic text is kept when GetErrorMessage throws or returns a blank string.
                string msg = "An error occurred during the request";
                try
                {
                    msg = Configuration.GetErrorMessage(response);
                    if(string.IsNullOrWhiteSpace(msg))
                    {
                        msg = "An error occurred during the request";
                    }
                }
                catch { }

                // Forbidden gets its own access-denied dialog in place of the extracted message.
                if (response.RequestError == RequestError.Forbidden)
                {
                    await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                    return;
                }
                await DialogService.DisplayAlertAsync("Error", msg, "OK");
            }
            catch (TaskCanceledException) { }
            finally
            {
                // Runs on every exit path, so IsBusy clears and a later save or refresh can start.
                cancellationTokenSource = null;
                IsSavingChanges = false;
            }
        }

        private async Task RefreshDataAsync()
        {
            // Skips while a save or another refresh is in progress.
            if (IsBusy)
            {
                return;
            }

            IsRefreshing = true;
            cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Without both privileges the role list is not fetched, and EditOrganisationRoles
                // keeps whatever it held.
                if (currentUser.HasViewOrganisationRolesPrivilege && currentUser.HasSetUserOrganisationRolesPrivilege)
                {
                    // Page 1 with int.MaxValue as page size requests all roles in one response.
                    var organisationRolesResponse = await organisationRolesApi.GetOrganisationRolesAsync(currentUser.OrganisationId, false,  1, int.MaxValue, null, cancellationTokenSource.Token);
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    if (organisationRolesResponse.Succeeded)
                    {
                        // Cleared only after a successful reply, so a failed request leaves the
                        // earlier list.
                        EditOrganisationRoles.Clear();
                        foreach (var role in organisationRolesResponse.Data.Content.Select(x => new SelectableOrganisationRole(x)))
                        {
                            EditOrganisationRoles.Add(role);
                        }
                        // Example: 3 roles give 120.
                        TotalRolesHeight = 40 * EditOrganisationRoles.Count;
                    }
                    else
                    {
                        if (organisationRolesResponse.RequestError == RequestError.Forbidden)
                        {
                            await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                        }
                        else
                        {
                            await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                        }
                    }
                }

                if (userId.HasValue)
                {
                    // The third argument is the current user's view-user-roles privilege.
                    var userResponse = await usersApi.GetUserAsync(currentUser.OrganisationId, userId.Value, currentUser.HasViewUserOrganisationRolesPrivilege, cancellationTokenSource.Token);
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();
                    if (userResponse.Succeeded)
                    {
                        userDto = userResponse.Data;
                        UpdateFieldsFromDto(userDto);
                    }
                    else if (userResponse.RequestError == RequestError.Exception)
                    {
                        await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                    }
                    else if (userResponse.RequestError == RequestError.Forbidden)
                    {
                        await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                    }
                    else
                    {
                        await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                        // This return is inside try, so the finally block still clears
                        // IsRefreshing.
                        return;
                    }
                }
            }
            catch (TaskCanceledException) { }
            finally
            {
                cancellationTokenSource = null;
                IsRefreshing = false;
            }
        }

        private void TrimInputFields()
        {
            // Each value is written back through its setter, so the bound fields show the trimmed
            // text.
            UserName = UserName.SecureTrim();
            FirstName = FirstName.SecureTrim();
            LastName = LastName.SecureTrim();
            CompanyName = CompanyName.SecureTrim();
            Email = Email.SecureTrim();
        }
        private void UpdateFieldsFromDto(UserDto userDto)
        {
            // A null record sets every field to null and leaves OrganisationRoles empty.
            UserName = userDto?.UserName;
            FirstName = userDto?.FirstName;
            LastName = userDto?.LastName;
            Email = userDto?.Email;
            CompanyName = userDto?.CompanyName;
            OrganisationRoles.Clear();

            try
            {
                // Errors from the change-tracking update are swallowed so they cannot stop the
                // role list from loading.
                UpdateChangeTrackingData(userDto?.CreatedBy, userDto?.CreatedOnUtc, userDto?.UpdatedBy, userDto?.UpdatedOnUtc);
            }
            catch { }

            if (userDto?.OrganisationRoles != null)
            {
                foreach (var role in userDto.OrganisationRoles.Select(x => new SelectableOrganisationRole(x)))
                {
                    role.IsSelected = true;
                    OrganisationRoles.Add(role);
                }

                // Recomputed only when the record has a role list; otherwise RolesHeight keeps its
                // earlier value.
                RolesHeight = 40 * OrganisationRoles.Count;
            }
        }
        #endregion
    }
}
