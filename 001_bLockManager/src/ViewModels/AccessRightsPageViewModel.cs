/*
 * Lists the organisation's access rights page by page, with optional text search and sorting, and
 * opens the add page or the details page. Loading runs through RefreshCollectionAsync when the
 * search text is blank and through SearchCommand otherwise. Both build the same sort parameters,
 * replace AccessRights with the returned page and copy the paging data back. They share
 * cancellationTokenSource and IsRefreshing: a new load cancels the running one, and only the
 * newest load clears the flag. isFiltered records whether the shown list came from a search, so
 * clearing the search text can reload the full list.
 */
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.AccessRights;
using bLockManager.Data;
using bLockManager.Interfaces;
using bLockManager.Services;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace bLockManager.ViewModels
{
    public class AccessRightsPageViewModel : ResourceCollectionViewModelBase
    {
        private readonly IAccessRightsApi accessRightsApi;
        private string searchString = "";
        private bool isRefreshing;
        /// <summary>
        /// Search text from the previous change, used to detect when the text becomes blank.
        /// </summary>
        private string oldSearchString = "";
        /// <summary>
        /// True after a search result was shown, false after an unfiltered load.
        /// </summary>
        private bool isFiltered = false;

        private CancellationTokenSource cancellationTokenSource;

        public IStatisticService statisticService { get; set; }
        public ObservableCollection<AccessRightDto> AccessRights { get; } = new ObservableCollection<AccessRightDto>();

        #region Public Properties

        public ICurrentUser currentUser { get; set; }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public String SearchString
        {
            get => searchString;
            set => SetProperty(ref searchString, value, SearchStringChanged);
        }

        #endregion Public Properties

        #region Command Properties

        private DelegateCommand refreshCommand;
        public DelegateCommand RefreshCommand => refreshCommand ?? (refreshCommand = new DelegateCommand(ExecuteRefreshCommand));

        private DelegateCommand addCommand;
        public DelegateCommand AddCommand => addCommand ?? (addCommand = new DelegateCommand(ExecuteAddCommand));

        /// <summary>
        /// Opens the details page for the tapped entry.
        /// </summary>
        public DelegateCommand<AccessRightDto> SelectAccessRightCmd { get; }

        #endregion Command Properties

        #region Constructors


        public AccessRightsPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IStatisticService statisticService, IAccessRightsApi accessRightsApi, ISynchronizationService synchronizationService)
            : base(navigationService, dialogService)
        {
            currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");
            this.accessRightsApi = accessRightsApi ?? throw new ArgumentNullException(nameof(accessRightsApi));
            this.statisticService = statisticService ?? throw new ArgumentNullException(nameof(statisticService));
            SelectAccessRightCmd = new DelegateCommand<AccessRightDto>(SelectCmd);
        }

        #endregion Constructors

        #region Command Execution and supporting Methods

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Blank search text loads the current page unfiltered; otherwise the search reruns
            // with the stored text. The load is not awaited, so statistics refresh alongside it.
            if (string.IsNullOrWhiteSpace(SearchString))
                RefreshCollectionAsync(default);
            else
            {
                try
                { SearchCommand.Execute(SearchString); }
                catch { }
            }
            statisticService.RefreshStatisticsAsync();
        }

        private async void ExecuteAddCommand()
        {
            await NavigationService.NavigateAsync("AccessRightAdd");
        }

        private async void SelectCmd(AccessRightDto accessRight)
        {
            var parameters = new NavigationParameters();
            // The details view model reads this id back under the same key.
            parameters.Add("accessRightId", accessRight.AccessRightId);
            await NavigationService.NavigateAsync("AccessRightDetails", parameters);
        }

        private void ExecuteRefreshCommand()
        {
            // Same reload rule as OnNavigatedTo, so a refresh keeps any active search.
            if (string.IsNullOrWhiteSpace(SearchString))
                RefreshCollectionAsync(default);
            else
            {
                try
                { SearchCommand.Execute(SearchString); }
                catch { }
            }
            statisticService.RefreshStatisticsAsync();
        }

        private void ExecuteNavigateToCommand(int? pageIndex)
        {
            // A null index is ignored.
            if (pageIndex != null)
                RefreshCollectionAsync(pageIndex.Value);
        }

        public void ExecuteSearchCommand()
        {
        }

        public void SearchStringChanged()
        {
            // Any change to the search text restarts at page 1; clearing "smith" to "" after a
            // filtered load reloads the unfiltered list.
            PageIndex = 1;
            if (!string.IsNullOrWhiteSpace(oldSearchString) && string.IsNullOrWhiteSpace(SearchString) && isFiltered)
                ExecuteRefreshCommand();
            oldSearchString = SearchString;
        }

        /// <summary>
        /// A new Command is created on every read of this property; its lambda holds the search
        /// logic.
        /// </summary>
        public ICommand SearchCommand => new Xamarin.Forms.Command<string>(async (string query) =>
        {
            // cancel running request
            if (IsRefreshing)
            {
                // A running search or refresh is cancelled; its finally then sees a different
                // current source and leaves IsRefreshing to this call.
                cancellationTokenSource?.Cancel();
                cancellationTokenSource = null;
            }

            var cts = new CancellationTokenSource();
            var token = cts.Token;
            cancellationTokenSource = cts;

            IsRefreshing = true;
            try
            {
                OrderByParameter[] orderBy;
                // "username" sorts by first name, then last name, in the same direction; any other
                // name is passed to the service as it is.
                if (OrderByPropertyName == "username")
                {
                    orderBy = new OrderByParameter[]
                    {
                    new OrderByParameter("User.FirstName", OrderByDirection),
                    new OrderByParameter("User.LastName", OrderByDirection)
                    };
                }
                else
                {
                    orderBy = new OrderByParameter[]
                    {
                    new OrderByParameter(OrderByPropertyName, OrderByDirection)
                    };
                }
                // call api
                var responseResult = await accessRightsApi.GetAccessRightsAsync(currentUser.OrganisationId, PageIndex, PageSize, orderBy, currentUser?.IsOrganisationOwner ?? false, query, null, token);
                token.ThrowIfCancellationRequested();

                if (responseResult.Succeeded)
                {
                    // clear old entries
                    ResultCount = responseResult.Data.Total;
                    AccessRights.Clear();

                    // Marks the list as filtered so clearing the search text later reloads the
                    // full list.
                    isFiltered = true;
                    // add received entries
                    foreach (var entry in responseResult.Data.Content)
                        AccessRights.Add(entry);

                    // The page index and count the server reports replace the local ones before
                    // paging is updated.
                    PageIndex = responseResult.Data.PageIndex;
                    PageCount = responseResult.Data.PageCount;
                    UpdatePaging();
                    return;
                }

                if (responseResult.RequestError == RequestError.Forbidden)
                {
                    await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                    return;
                }

                await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                // cleanup cancellation token source if not cancelled by someone else
                if (cts.Equals(cancellationTokenSource))
                {
                    cancellationTokenSource = null;
                    IsRefreshing = false;
                }
                // The source is disposed in every case, after the current-source check.
                cts.Dispose();
            }
        });

        protected override async Task RefreshCollectionAsync(int? newPageIndex = null)
        {
            // With search text, paging goes through SearchCommand, and newPageIndex is applied to
            // PageIndex first because the search reads PageIndex.
            if (!string.IsNullOrWhiteSpace(SearchString))
            {
                try
                {
                    if (newPageIndex != null)
                        PageIndex = newPageIndex.Value;
                    SearchCommand.Execute(SearchString);
                }
                catch { }
                return;
            }
            // cancel running request
            if (IsRefreshing)
            {
                cancellationTokenSource?.Cancel();
                cancellationTokenSource = null;
            }

            var cts = new CancellationTokenSource();
            var token = cts.Token;
            cancellationTokenSource = cts;

            IsRefreshing = true;
            try
            {
                // Same sort mapping as the search; the request uses newPageIndex when given, else
                // the current PageIndex, and passes no query.
                OrderByParameter[] orderBy;
                if (OrderByPropertyName == "username")
                {
                    orderBy = new OrderByParameter[]
                    {
                    new OrderByParameter("User.FirstName", OrderByDirection),
                    new OrderByParameter("User.LastName", OrderByDirection)
                    };
                }
                else
                {
                    orderBy = new OrderByParameter[]
                    {
                    new OrderByParameter(OrderByPropertyName, OrderByDirection)
                    };
                }
                // call api
                var responseResult = await accessRightsApi.GetAccessRightsAsync(currentUser.OrganisationId, newPageIndex ?? PageIndex, PageSize, orderBy, currentUser?.IsOrganisationOwner ?? false, token);
                token.ThrowIfCancellationRequested();

                if (responseResult.Succeeded)
                {
                    // clear old entries
                    ResultCount = responseResult.Data.Total;
                    AccessRights.Clear();

                    // Marks the list as unfiltered, so a later cleared search does not trigger
                    // another reload.
                    isFiltered = false;
                    // add received entries
                    foreach (var entry in responseResult.Data.Content)
                        AccessRights.Add(entry);

                    PageIndex = responseResult.Data.PageIndex;
                    PageCount = responseResult.Data.PageCount;
                    UpdatePaging();
                    return;
                }

                if (responseResult.RequestError == RequestError.Forbidden)
                {
                    await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                    return;
                }

                await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                // cleanup cancellation token source if not cancelled by someone else
                if (cts.Equals(cancellationTokenSource))
                {
                    cancellationTokenSource = null;
                    IsRefreshing = false;
                }
                cts.Dispose();
            }
        }

        #endregion Command Execution and supporting Methods
    }
}
