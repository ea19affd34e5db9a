/*
 * Loads the signed-in user's organisation roles one page at a time into Roles, through a single
 * IOrganisationRolesApi request that gets the search text as its query when SearchString is
 * non-blank and null otherwise. Navigation to the page, the refresh command and the paging base's
 * RefreshCollectionAsync all reach LoadAsync, either directly or through SearchCommand.
 * Overlapping loads share cancellationTokenSource and IsRefreshing: each new load cancels the
 * running one, and only the newest load may clear IsRefreshing. Emptying the search field after a
 * filtered load reloads the unfiltered list.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using bLockManager.Interfaces;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.OrganisationRoles;
using Xamarin.Forms;

namespace bLockManager.ViewModels
{
    /// <summary>
    /// Paged role list. A non-blank SearchString sends every load through the search request
    /// instead of the plain list.
    /// </summary>
    public class RolesPageViewModel : ResourceCollectionViewModelBase
    {
        #region + Fields
        /// <summary>
        /// Cleared and refilled on each successful load, so it holds exactly one page.
        /// </summary>
        public ObservableCollection<OrganisationRoleDto> Roles { get; } = new ObservableCollection<OrganisationRoleDto>();
        /// <summary>
        /// Its OrganisationId scopes every role request.
        /// </summary>
        public ICurrentUser currentUser { get; set; }

        private readonly IOrganisationRolesApi organisationRolesApi;
        private bool isRefreshing = false;
        private string searchString = "";
        /// <summary>
        /// The search text before the latest change, kept to detect a change from non-blank to
        /// blank.
        /// </summary>
        private string oldSearchString = "";
        /// <summary>
        /// True when the shown page came from a search request; a plain load sets it back to false.
        /// </summary>
        private bool isFiltered = false;
        /// <summary>
        /// Belongs to the newest running load and is null when no load is running.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        #endregion
        #region + Properties
        public bool IsRefreshing { get => isRefreshing; set => SetProperty(ref isRefreshing, value); }
        /// <summary>
        /// Prism runs SearchStringChanged only when the new value differs from the stored one.
        /// </summary>
        public string SearchString { get => searchString; set => SetProperty(ref searchString, value, SearchStringChanged); }
        #endregion
        #region + Commands
        private DelegateCommand refreshCommand;
        public DelegateCommand RefreshCommand => refreshCommand ?? (refreshCommand = new DelegateCommand(ExecuteRefreshCommand));
        private DelegateCommand addCommand;
        public DelegateCommand AddCommand => addCommand ?? (addCommand = new DelegateCommand(ExecuteAddCommand));
        public DelegateCommand<OrganisationRoleDto> SelectRoleCmd { get; }
        #endregion


        #region + Ctors

        public RolesPageViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IOrganisationRolesApi organisationRolesApi,
            ISynchronizationService synchronizationService
            )
                : base(navigationService, dialogService)
        {
            // Throws when the synchronization service or its current user is null, because every
            // request needs the user's organisation.
            currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");

            this.organisationRolesApi = organisationRolesApi ?? throw new ArgumentNullException(nameof(organisationRolesApi));
            SelectRoleCmd = new DelegateCommand<OrganisationRoleDto>(SelectCmd);
        }
        #endregion
        #region \ Overrides

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reloads on each arrival, keeping the current search text and page.
            ExecuteRefreshCommand();
        }

        private async void SelectCmd(OrganisationRoleDto role)
        {
            var nav = new NavigationParameters();
            // The key must match the "roleId" read in RoleDetailsViewModel.OnNavigatedTo.
            nav.Add("roleId", role.OrganisationRoleId);
            await (NavigationService.NavigateAsync("RoleDetails", nav));
        }
        private async void ExecuteAddCommand()
        {
            await (NavigationService.NavigateAsync("RoleAdd"));
        }
        /// <summary>
        /// With a blank SearchString, RefreshCollectionAsync loads the current PageIndex
        /// unfiltered; otherwise the search runs again with the same text.
        /// </summary>
        private void ExecuteRefreshCommand()
        {
            if (string.IsNullOrWhiteSpace(SearchString))
            {
                RefreshCollectionAsync();
            }
            else
            {
                SearchCommand.Execute(SearchString);
            }
        }

        public void SearchStringChanged()
        {
            // Any edit of the search text sends the next load back to page 1.
            PageIndex = 1;
            // Example: a load filtered by "admin" has run and the text becomes blank, so the old
            // text is non-blank, the new one is blank and isFiltered is true, and the full list
            // reloads from page 1; typing "a" into an empty field starts no load here.
            if (!string.IsNullOrWhiteSpace(oldSearchString)
                && string.IsNullOrWhiteSpace(SearchString)
                && isFiltered)
            {
                ExecuteRefreshCommand();
            }
            oldSearchString = SearchString;
        }
        /// <summary>
        /// A new Command is created each time the property is read; it searches with the current
        /// PageIndex.
        /// </summary>
        public System.Windows.Input.ICommand SearchCommand => new Command<string>(async (query) => await LoadAsync(PageIndex, query));

        protected override Task RefreshCollectionAsync(int? newPageIndex = null)
        {
            // While a search is active, paging must keep the filter, so it goes through
            // SearchCommand rather than the plain load.
            if (!string.IsNullOrWhiteSpace(SearchString))
            {
                // The search reads PageIndex, so the requested page is stored there first.
                if (newPageIndex.HasValue)
                {
                    PageIndex = newPageIndex.Value;
                }
                // Execute does not wait for the async load, so the completed task returned next
                // does not mean the page has arrived.
                SearchCommand.Execute(SearchString);
                return Task.CompletedTask;
            }
            return LoadAsync(newPageIndex ?? PageIndex, null);
        }

        /// <summary>
        /// Loads one page, searched when query is given. Only the newest request may update the
        /// list and the refresh state.
        /// </summary>
        private async Task LoadAsync(int pageIndex, string query)
        {
            // A load is still running: its token is cancelled, and its finally block will then see
            // a different source and leave IsRefreshing to this load.
            if (IsRefreshing)
            {
                cancellationTokenSource?.Cancel();
                cancellationTokenSource = null;
            }

            var cts = new CancellationTokenSource();
            var cancellationToken = cts.Token;
            // Stored before the first await, so a later call can find and cancel this load.
            cancellationTokenSource = cts;
            IsRefreshing = true;

            try
            {
                var response = await organisationRolesApi.GetOrganisationRolesAsync(
                    currentUser.OrganisationId,
                    false,
                    pageIndex,
                    PageSize,
                    OrderByParameter,
                    query,
                    null,
                    cancellationToken);
                // If a newer load cancelled this one during the request, the stale response is
                // dropped here and the exception is swallowed below.
                cancellationToken.ThrowIfCancellationRequested();

                if (response.Succeeded)
                {
                    ResultCount = response.Data.Total;
                    Roles.Clear();

                    isFiltered = query != null;
                    foreach (var role in response.Data.Content)
                    {
                        Roles.Add(role);
                    }

                    // The page number shown is taken from the response rather than from the
                    // request.
                    PageIndex = response.Data.PageIndex;
                    PageCount = response.Data.PageCount;
                    UpdatePaging();
                }
                else
                {
                    if (response.RequestError == RequestError.Forbidden)
                    {
                        await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                    }
                    else
                    {
                        await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                    }
                }
            }
            catch (OperationCanceledException) { }
            finally
            {
                // Example: load A runs, load B cancels it and stores its own source; A's finally
                // sees B's source and changes nothing, and B's finally later clears the field and
                // IsRefreshing.
                if (Equals(cts, cancellationTokenSource))
                {
                    cancellationTokenSource = null;
                    IsRefreshing = false;
                }
                // Each load disposes only the source it created.
                cts.Dispose();
            }
        }
        #endregion
    }
}
