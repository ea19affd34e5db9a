/*
 * Shows a paged list of the organisation's users and opens the details or add page. A blank
 * SearchString loads pages through RefreshCollectionAsync, while a non-blank one routes every load
 * through SearchCommand. isFiltered records which of the two filled Users, so clearing the search
 * can restore the unfiltered list. Both paths share cancellationTokenSource: a new load cancels a
 * running one, and only the load that still owns the field clears IsRefreshing. Navigating to the
 * page and the refresh command also ask the statistics service to refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using bLockManager.Data;
using bLockManager.Interfaces;
using bLockManager.Services;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Users;
using Xamarin.Forms;

namespace bLockManager.ViewModels
{
    public class UsersPageViewModel : ResourceCollectionViewModelBase
    {
        #region + Fields
        public ObservableCollection<UserDto> Users { get; } = new ObservableCollection<UserDto>();
        public IStatisticService statisticService { get; set; }
        public ICurrentUser currentUser { get; set; }

        private readonly IUsersApi usersApi;
        private bool isRefreshing = false;
        private string searchString = "";
        /// <summary>
        /// Previous search text, compared in SearchStringChanged to detect that a search was
        /// cleared.
        /// </summary>
        private string oldSearchString = "";
        /// <summary>
        /// True while Users holds search results rather than the plain list.
        /// </summary>
        private bool isFiltered = false;
        private CancellationTokenSource cancellationTokenSource;
        #endregion
        #region + Properties
        public bool IsRefreshing { get => isRefreshing; set => SetProperty(ref isRefreshing, value); }
        /// <summary>
        /// SearchStringChanged runs only when the text actually changes.
        /// </summary>
        public string SearchString { get => searchString; set => SetProperty(ref searchString, value, SearchStringChanged); }
        #endregion
        #region + Commands
        private DelegateCommand refreshCommand;
        public DelegateCommand RefreshCommand => refreshCommand ?? (refreshCommand = new DelegateCommand(ExecuteRefreshCommand));
        private DelegateCommand addCommand;
        public DelegateCommand AddCommand => addCommand ?? (addCommand = new DelegateCommand(ExecuteAddCommand));
        public DelegateCommand<UserDto> SelectUserCmd { get; }
        #endregion


        #region + Ctors

        public UsersPageViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IStatisticService statisticService,
            IUsersApi usersApi,
            ISynchronizationService synchronizationService
            )
                : base(navigationService, dialogService)
        {
            currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");

            this.usersApi = usersApi ?? throw new ArgumentNullException(nameof(usersApi));
            this.statisticService = statisticService ?? throw new ArgumentNullException(nameof(statisticService));
            SelectUserCmd = new DelegateCommand<UserDto>(SelectCmd);
        }
        #endregion
        #region \ Overrides

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Repeats the matching load mode on arrival: pending search text re-runs the search,
            // otherwise the plain list reloads; the returned Task is not awaited.
            if (string.IsNullOrWhiteSpace(SearchString))
            {
                RefreshCollectionAsync();
            }
            else
            {
                try
                {
                    SearchCommand.Execute(SearchString);
                }
                catch { }
            }

            statisticService.RefreshStatisticsAsync();
        }

        private async void SelectCmd(UserDto user)
        {
            // UserDetailsViewModel reads this userId key in its OnNavigatedTo.
            var nav = new NavigationParameters();
            nav.Add("userId", user.UserId);
            await (NavigationService.NavigateAsync("UserDetails", nav));
        }
        private async void ExecuteAddCommand()
        {
            await (NavigationService.NavigateAsync("UserAdd"));
        }
        /// <summary>
        /// Same branching as OnNavigatedTo, also called from SearchStringChanged when a search is
        /// cleared.
        /// </summary>
        private void ExecuteRefreshCommand()
        {
            if (string.IsNullOrWhiteSpace(SearchString))
            {
                RefreshCollectionAsync();
            }
            else
            {
                try
                {
                    SearchCommand.Execute(SearchString);
                }
                catch { }
            }

            statisticService.RefreshStatisticsAsync();
        }
        private void ExecuteNavigateToCommand(int? pageIndex)
        {
            // A null page index does nothing; otherwise RefreshCollectionAsync loads that page and
            // keeps any active search.
            if (pageIndex.HasValue)
            {
                RefreshCollectionAsync(pageIndex.Value);
            }
        }

        public void SearchStringChanged()
        {
            // Any text change returns to the first page, so a new filter does not start on a later
            // page.
            PageIndex = 1;
            // Reloads the plain list only when non-blank text was cleared while search results are
            // shown. Example: "ann" to "" with isFiltered true refreshes; typing into an empty box
            // loads nothing until SearchCommand runs.
            if (!string.IsNullOrWhiteSpace(oldSearchString)
                && string.IsNullOrWhiteSpace(SearchString)
                && isFiltered)
            {
                ExecuteRefreshCommand();
            }
            oldSearchString = SearchString;
        }
        public System.Windows.Input.ICommand SearchCommand
        {
            get
            {
                // A new Command is built on every get, so state between searches lives in the
                // fields, not in the command.
                return new Command<string>(async (query) =>
                {
                    // Cancels any running load, search or plain, so its late result cannot
                    // overwrite this one.
                    if (IsRefreshing)
                    {
                        cancellationTokenSource?.Cancel();
                        cancellationTokenSource = null;
                    }

                    // The local cts lets the finally block tell whether this search is still the
                    // current one.
                    var cts = new CancellationTokenSource();
                    var cancellationToken = cts.Token;
                    cancellationTokenSource = cts;
                    IsRefreshing = true;

                    try
                    {
                        // Uses PageIndex as it stands; RefreshCollectionAsync sets it before
                        // executing to page through results.
                        var response = await usersApi.GetUsersAsync(
                            currentUser.OrganisationId,
                            false,
                            PageIndex,
                            PageSize,
                            OrderByParameter,
                            currentUser?.IsOrganisationOwner == true,
                            query,
                            null,
                            cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();

                        if (response.Succeeded)
                        {
                            ResultCount = response.Data.Total;
                            Users.Clear();

                            // Marks the list as search results so clearing the text later restores
                            // the full list.
                            isFiltered = true;
                            foreach (var user in response.Data.Content)
                            {
                                Users.Add(user);
                            }

                            // Paging state is taken from the reply, then UpdatePaging applies it.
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
                        // Only the search that still owns the field resets it and IsRefreshing, so
                        // a superseded search cannot switch off the newer load's indicator; its
                        // own source is disposed either way.
                        if (Equals(cts, cancellationTokenSource))
                        {
                            cancellationTokenSource = null;
                            IsRefreshing = false;
                        }
                        cts.Dispose();
                    }
                });
            }
        }
        protected override async Task RefreshCollectionAsync(int? newPageIndex = null)
        {
            // With search text present, paging goes through the search so the filter is kept;
            // PageIndex is set first because the search reads it.
            if (!string.IsNullOrWhiteSpace(SearchString))
            {
                try
                {
                    if (newPageIndex.HasValue)
                    {
                        PageIndex = newPageIndex.Value;
                    }
                    SearchCommand.Execute(SearchString);
                }
                catch { }
                return;
            }


            if (IsRefreshing)
            {
                cancellationTokenSource?.Cancel();
                cancellationTokenSource = null;
            }

            var cts = new CancellationTokenSource();
            var cancellationToken = cts.Token;
            cancellationTokenSource = cts;
            IsRefreshing = true;

            try
            {
                var response = await usersApi.GetUsersAsync(
                    currentUser.OrganisationId,
                    false,
                    newPageIndex ?? PageIndex,
                    PageSize,
                    OrderByParameter,
                    currentUser?.IsOrganisationOwner == true,
                    cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                if (response.Succeeded)
                {
                    ResultCount = response.Data.Total;
                    Users.Clear();

                    // Marks the list as unfiltered, so clearing the search box triggers no extra
                    // reload.
                    isFiltered = false;
                    foreach (var user in response.Data.Content)
                    {
                        Users.Add(user);
                    }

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
                // Same ownership check as in SearchCommand.
                if (Equals(cts, cancellationTokenSource))
                {
                    cancellationTokenSource = null;
                    IsRefreshing = false;
                }
                cts.Dispose();
            }
        }
        #endregion
    }
}
