/*
 * Backs a page for creating a user in the signed-in user's organisation. On navigation to the page
 * it loads the organisation's roles into a selectable list, but only if the current user may both
 * view roles and set user roles, and then sizes the role area from the role count. The create
 * command trims the entered text, checks that the two passwords match, collects the selected role
 * ids and asks whether to send an invitation email. It then sends the create request and either
 * navigates back or shows an error dialog. Both async operations share one cancellation token
 * source field, which each replaces when it starts and sets to null when it ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Prism;
using Prism.Services;
using Prism.Navigation;
using Prism.Commands;

using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Users;

using bLockManager.Services;
using bLockManager.Interfaces;
using bLockManager.Data;


namespace bLockManager.ViewModels
{
    /// <summary>
    /// View model for the add-user page; bound properties raise change notifications through
    /// SetProperty, and construction fails unless a connected user is available.
    /// </summary>
    public class UserAddViewModel : ViewModelBase
    {
        public ICurrentUser currentUser { get; set; }

        private UserDto userDto = null;
        private int? userId;

        private string userName = "";
        private string firstName = "";
        private string lastName = "";
        private string email = "";
        private string companyName = "";
        private string password = "";
        private string passwordConfirmation = "";
        /// <summary>
        /// ExecuteCreateCommand overwrites this from the dialog answer before every request, so the
        /// initial true never reaches the request.
        /// </summary>
        private bool sendInvitationEmail = true;


        /// <summary>
        /// Stays at 100 until roles load; OnNavigatedTo then sets 40 per role, e.g. 3 roles give
        /// 120 and 0 roles give 0.
        /// </summary>
        private int rolesHeight = 100;
        public int RolesHeight
        {
            get { return rolesHeight; }
            set { SetProperty(ref rolesHeight, value); }
        }
        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }

        public string FirstName
        {
            get { return firstName; }
            set { SetProperty(ref firstName, value); }
        }

        public string LastName
        {
            get { return lastName; }
            set { SetProperty(ref lastName, value); }
        }

        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }

        public string CompanyName
        {
            get { return companyName; }
            set { SetProperty(ref companyName, value); }
        }

        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        public string PasswordConfirmation
        {
            get { return passwordConfirmation; }
            set { SetProperty(ref passwordConfirmation, value); }
        }

        public bool SendInvitationEmail
        {
            get { return sendInvitationEmail; }
            set { SetProperty(ref sendInvitationEmail, value); }
        }

        private DelegateCommand _createCommand;
        /// <summary>
        /// Created on first access and cached, so every binding gets the same command instance.
        /// </summary>
        public DelegateCommand CreateCommand => _createCommand ?? (_createCommand = new DelegateCommand(ExecuteCreateCommand));
        private DelegateCommand _abortCommand;
        public DelegateCommand AbortCommand => _abortCommand ?? (_abortCommand = new DelegateCommand(ExecuteAbortCommand));

        /// <summary>
        /// Filled by RefreshDataAsync; each entry wraps a role DTO and carries the IsSelected flag
        /// that ExecuteCreateCommand reads.
        /// </summary>
        public ObservableCollection<SelectableOrganisationRole> EditOrganisationRoles { get; } = new ObservableCollection<SelectableOrganisationRole>();


        /// <summary>
        /// Toggles the tapped role's selection through SelectCmd.
        /// </summary>
        public DelegateCommand<SelectableOrganisationRole> SelectRole { get; }

        private bool isRefreshing = false;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            // IsBusy is derived from this flag and IsSavingChanges, so each setter raises IsBusy's
            // change only when its own value actually changed.
            protected set { if (SetProperty(ref isRefreshing, value)) { RaisePropertyChanged("IsBusy"); } }
        }

        private bool isSavingChanges = false;
        public bool IsSavingChanges
        {
            get { return isSavingChanges; }
            protected set { if (SetProperty(ref isSavingChanges, value)) { RaisePropertyChanged("IsBusy"); } }
        }

        /// <summary>
        /// True while either flag is set; RefreshDataAsync checks it to avoid starting a second
        /// load.
        /// </summary>
        public bool IsBusy
        {
            get { return (IsRefreshing || IsSavingChanges); }
        }

        private readonly IUsersApi usersApi;
        private readonly IOrganisationRolesApi organisationRolesApi;

        /// <summary>
        /// RefreshDataAsync and ExecuteCreateCommand share this field; each assigns a new source on
        /// start and sets it to null in its finally block.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = null;

        public UserAddViewModel(INavigationService navigationService,
            IPageDialogService dialogService,
            IOrganisationRolesApi organisationRolesApi,
            IUsersApi usersApi,
            ISynchronizationService synchronizationService)
            : base(navigationService, dialogService)
        {
            // The null-conditional means both a missing synchronization service and a service with
            // no current user lead to the exception below.
            ICurrentUser usr = synchronizationService?.currentUser;
            if (usr == null)
            {
                throw new Exception("View model requires connected user");
            }
            this.currentUser = usr;
            this.usersApi = usersApi ?? throw new ArgumentNullException(nameof(usersApi));
            this.organisationRolesApi = organisationRolesApi ?? throw new ArgumentNullException(nameof(organisationRolesApi));

            SelectRole = new DelegateCommand<SelectableOrganisationRole>(SelectCmd);
        }

        ~UserAddViewModel()
        {
        }

        /// <summary>
        /// Clears the fields and ignores any exception raised while doing so.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                ClearFields();

            }
            catch { }
        }

        /// <summary>
        /// As async void, the navigation call does not wait for this; RolesHeight is set only after
        /// the load returns, from whatever the list holds at that point.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            await RefreshDataAsync();

            RolesHeight = 40 * EditOrganisationRoles.Count;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            ClearFields();
        }

        public async void ExecuteAbortCommand()
        {
            await NavigationService.GoBackAsync();

        }

        private async Task RefreshDataAsync()
        {
            // Returning here leaves the current roles and flags untouched.
            if (IsBusy)
            {
                //Already fetching data
                return;
            }

            IsRefreshing = true;

            cancellationTokenSource = new CancellationTokenSource();
            try
            {
                // Both privileges are required; without either, no request is made and the list
                // keeps its contents, while finally resets the flag again.
                if (!currentUser.HasViewOrganisationRolesPrivilege || !currentUser.HasSetUserOrganisationRolesPrivilege)
                {
                    IsRefreshing = false;
                    return;
                }
                // Page 1 with int.MaxValue as page size fetches all roles in a single call.
                var rolesResult = await organisationRolesApi.GetOrganisationRolesAsync(currentUser.OrganisationId, false, 1, int.MaxValue, null, cancellationTokenSource.Token);

                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                if (rolesResult.Succeeded)
                {
                    // The list is cleared only on success, so a failed load keeps any roles
                    // already shown.
                    EditOrganisationRoles.Clear();
                    foreach (SelectableOrganisationRole role in rolesResult.Data.Content.Select(x => new SelectableOrganisationRole(x)))
                    {
                        EditOrganisationRoles.Add(role);
                    }
                }
                else
                {
                    // Forbidden gets an access-denied message; every other failure shows a generic
                    // error.
                    if (rolesResult.RequestError == RequestError.Forbidden)
                    {
                        await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                    }
                    else
                    {
                        await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                    }
                }
            }
            catch (TaskCanceledException) { }
            finally
            {
                // Runs on success, failure and early return alike, so the busy state is always
                // released.
                cancellationTokenSource = null;

                IsRefreshing = false;
            }
        }

        private void SelectCmd(SelectableOrganisationRole role)
        {
            role.IsSelected = !role.IsSelected;
        }

        public async void ExecuteCreateCommand()
        {
            cancellationTokenSource = new CancellationTokenSource();
            try
            {
                TrimInputFields();
                // Normalising null to empty makes null and empty compare equal, e.g. a null
                // password with an empty confirmation passes the check.
                if (password == null)
                    password = "";
                if (passwordConfirmation == null)
                    passwordConfirmation = "";

                if (password != passwordConfirmation)
                {
                    await DialogService.DisplayAlertAsync("Error", "The entered passwords do not match.", "OK");
                    return;
                }
                // Stays null without the set-roles privilege, so the request then carries no role
                // ids; otherwise it is a deferred LINQ query over the current selection,
                // enumerated when the request consumes it.
                IEnumerable<int> roles = null;
                if (currentUser.HasSetUserOrganisationRolesPrivilege)
                {
                    roles = EditOrganisationRoles.Where(x => x.IsSelected).Select(x => x.Id);
                }

                // Starting from false means answering No leaves false; only the Yes button sets
                // true.
                SendInvitationEmail = false;
                if (await DialogService.DisplayAlertAsync("Invitation mail", "Should an invitation email be sent to the user?", "Yes", "No"))
                {
                    SendInvitationEmail = true;
                }

                // The password comes from the normalised field; the confirmation is only used for
                // the comparison above and is not sent.
                CreateUserDto createDto = new CreateUserDto
                {
                    UserName = UserName,
                    Email = Email,
                    FirstName = FirstName,
                    LastName = LastName,
                    Password = password,
                    OrganisationRoleIds = roles,
                    SendInvitationEmail = SendInvitationEmail,
                    CompanyName = CompanyName
                };

                // The user is created in the current user's organisation.
                var requestResult = await usersApi.AddUserAsync(currentUser.OrganisationId, createDto, cancellationTokenSource.Token);
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                if (requestResult.Succeeded)
                {
                    await DialogService.DisplayAlertAsync("Success", "The user was created successfully.", "OK");
                    await NavigationService.GoBackAsync();
                }
                else
                {
                    // Fallback text used when GetErrorMessage throws or returns blank text.
                    string displayText = "An error occurred during the request";

                    try
                    {
                        displayText = requestResult.GetErrorMessage();

                        if (string.IsNullOrWhiteSpace(displayText))
                        {
                            displayText = "An error occurred during the request";
                        }
                    }
                    catch { }

                    // Forbidden replaces the server's message with the access-denied text.
                    if (requestResult.RequestError == RequestError.Forbidden)
                    {
                        await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                    }
                    else
                    {
                        await DialogService.DisplayAlertAsync("Error", displayText, "OK");
                    }
                }
            }
            catch (TaskCanceledException)
            { }
            finally
            {
                cancellationTokenSource = null;
            }
        }

        private void TrimInputFields()
        {
            // Only names, company and email are trimmed; the passwords are compared and sent
            // exactly as entered, whitespace included.
            UserName = UserName.SecureTrim();
            FirstName = FirstName.SecureTrim();
            LastName = LastName.SecureTrim();
            CompanyName = CompanyName.SecureTrim();
            Email = Email.SecureTrim();
        }

        private void ClearFields()
        {
            // Resets the text fields and the role list; Password, PasswordConfirmation and
            // SendInvitationEmail keep their values.
            UserName = "";
            FirstName = "";
            LastName = "";
            Email = "";
            CompanyName = "";

            EditOrganisationRoles.Clear();

        }

    }


}
