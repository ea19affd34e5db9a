/*
 * Pages through the organisation's lock access log into AccessLog, either unfiltered or filtered
 * by SearchString. The loading pattern matches the events page: SearchCommand and
 * RefreshCollectionAsync share one cancellation source and IsRefreshing, and a new load cancels
 * the one in flight. Both loaders send the current user's organisation-owner flag with each
 * request. They also expand the "username" sort into first- and last-name fields. The ordering is
 * reset to Timestamp ascending each time the page is shown.
 */
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs;
using bLockManager.Interfaces;

namespace bLockManager.ViewModels
{
    public class HistoryPageViewModel : ResourceCollectionViewModelBase
    {
        private readonly ILockAccessLogsApi lockAccessLogsApi;
        private readonly ICurrentUser currentUser;


        /// <summary>
        /// Cleared and refilled on each successful load; a failed or cancelled load leaves the
        /// previous page in place.
        /// </summary>
        public ObservableCollection<LockAccessLogDto> AccessLog { get; } = new ObservableCollection<LockAccessLogDto>();


        private bool isRefreshing = false;

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public string SearchString
        {
            get => searchString; set
                => SetProperty(ref searchString, value, SearchStringChanged);
        }

        private string searchString = "";

        private string oldSearchString = "";
        /// <summary>
        /// Records whether AccessLog currently holds search results, which SearchStringChanged
        /// needs to decide whether clearing the box must reload.
        /// </summary>
        private bool isFiltered;

        /// <summary>
        /// Belongs to the load in flight, or is null; a loader clears it only if it still owns it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        private DelegateCommand refreshCommand;
        public DelegateCommand RefreshCommand => refreshCommand ?? (refreshCommand = new DelegateCommand(ExecuteRefreshCommand));


        public HistoryPageViewModel(INavigationService navigationService, IPageDialogService dialogService,
            ILockAccessLogsApi lockAccessLogsApi, ISynchronizationService synchronizationService)
            : base(navigationService, dialogService)
        {
            // The current user is required up front because every request is scoped to its
            // OrganisationId.
            this.currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");
            this.lockAccessLogsApi = lockAccessLogsApi ?? throw new ArgumentNullException(nameof(lockAccessLogsApi));
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Runs on every arrival, so any sort chosen before leaving the page is replaced by
            // Timestamp ascending.
            OrderByPropertyName = "Timestamp";
            OrderByDirection = OrderByDirection.Ascending;
            // A search left in the box is re-run on return instead of showing the unfiltered list.
            if (string.IsNullOrWhiteSpace(SearchString))
            {
                RefreshCollectionAsync();
            }
            else
                try
                {
                    SearchCommand.Execute(SearchString);

                }
                catch { }
        }

        private void ExecuteRefreshCommand()
        {
            if (string.IsNullOrWhiteSpace(SearchString))
            {
                RefreshCollectionAsync();
            }
            else
                try
                {
                    SearchCommand.Execute(SearchString);

                }
                catch { }
        }

        /// <summary>
        /// A null page index is ignored; otherwise that page is reloaded, with the search path
        /// chosen inside RefreshCollectionAsync.
        /// </summary>
        private void ExecuteNavigateToCommand(int? pageIndex)
        {
            if (pageIndex is object)
            {
                RefreshCollectionAsync(pageIndex);
            }
        }




        /// <summary>
        /// Resets to page 1 on any change. Only clearing non-blank text while filtered results are
        /// shown reloads immediately, which brings back the unfiltered first page.
        /// </summary>
        public void SearchStringChanged()
        {
            PageIndex = 1;
            if (!string.IsNullOrWhiteSpace(oldSearchString) && string.IsNullOrWhiteSpace(SearchString) && isFiltered)
            {
                ExecuteRefreshCommand();
            }
            oldSearchString = SearchString;
        }


        public ICommand SearchCommand
        {
            get
            {
                // Each read creates a fresh Command; its handler uses the current PageIndex, so
                // callers set the page before Execute.
                return new Command<string>(async (query) =>
                {
                    // stop if in progress
                    if (IsRefreshing)
                    {
                        // The older handler's cancelled token stops it at its cancellation check,
                        // so its reply never reaches AccessLog.
                        cancellationTokenSource?.Cancel();
                        cancellationTokenSource = null;
                    }

                    var newCancellationTokenSource = new CancellationTokenSource();
                    var cancellationToken = newCancellationTokenSource.Token;
                    cancellationTokenSource = newCancellationTokenSource;
                    IsRefreshing = true;

                    OrderByParameter[] orderBy;
                    // "username" is expanded to FirstName then LastName with the same direction;
                    // any other property name is passed through as a single field.
                    if (this.OrderByPropertyName == "username")
                    {
                        orderBy = new OrderByParameter[] { new OrderByParameter("User.FirstName", OrderByDirection), new OrderByParameter("User.LastName", OrderByDirection) };
                    }
                    else
                    {
                        orderBy = new OrderByParameter[] { new OrderByParameter(OrderByPropertyName, OrderByDirection) };
                    }

                    try
                    {
                        // The owner flag falls back to false when no user is present.
                        var result = await lockAccessLogsApi.GetLockAccessLogsAsync(currentUser.OrganisationId, this.PageIndex, PageSize, orderBy, currentUser?.IsOrganisationOwner ?? false, query, null, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();

                        if (result.Succeeded)
                        {
                            ResultCount = result.Data.Total;
                            isFiltered = true;
                            AccessLog.Clear();
                            foreach (var item in result.Data.Content)
                            {
                                AccessLog.Add(item);
                            }
                            // The page index and count from the reply overwrite the local ones.
                            PageIndex = result.Data.PageIndex;
                            PageCount = result.Data.PageCount;
                            UpdatePaging();
                        }
                        else if (result.RequestError == RequestError.Forbidden)
                        {
                            await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                        }
                        else
                        {
                            await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    finally
                    {
                        // A late-finishing cancelled request sees a different source here and
                        // leaves IsRefreshing to the request that replaced it.
                        if (newCancellationTokenSource.Equals(cancellationTokenSource))
                        {
                            cancellationTokenSource = null;
                            IsRefreshing = false;
                        }
                        newCancellationTokenSource.Dispose();
                    }
                });
            }
        }

        /// <summary>
        /// With search text, PageIndex is moved first and SearchCommand does the loading, because
        /// its handler has no page parameter.
        /// </summary>
        protected override async Task RefreshCollectionAsync(int? newPageIndex = null)
        {
            if (!string.IsNullOrWhiteSpace(SearchString))
            {
                try
                {
                    if (newPageIndex.HasValue)
                        this.PageIndex = newPageIndex.Value;
                    SearchCommand.Execute(SearchString);
                }
                catch { }
                return;
            }

            // stop if in progress
            if (IsRefreshing)
            {
                cancellationTokenSource?.Cancel();
                cancellationTokenSource = null;
            }

            var newCancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = newCancellationTokenSource.Token;
            cancellationTokenSource = newCancellationTokenSource;
            IsRefreshing = true;
            OrderByParameter[] orderBy;
            if (this.OrderByPropertyName == "username")
            {
                orderBy = new OrderByParameter[] { new OrderByParameter("User.FirstName", OrderByDirection), new OrderByParameter("User.LastName", OrderByDirection) };
            }
            else
            {
                orderBy = new OrderByParameter[] { new OrderByParameter(OrderByPropertyName, OrderByDirection) };
            }

            try
            {
                // The unfiltered request takes newPageIndex directly, falling back to PageIndex
                // when it is null.
                var result = await lockAccessLogsApi.GetLockAccessLogsAsync(currentUser.OrganisationId, newPageIndex ?? PageIndex, PageSize, orderBy, currentUser?.IsOrganisationOwner ?? false, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                if (result.Succeeded)
                {
                    ResultCount = result.Data.Total;
                    isFiltered = false;
                    AccessLog.Clear();
                    foreach (var item in result.Data.Content)
                    {
                        AccessLog.Add(item);
                    }
                    PageIndex = result.Data.PageIndex;
                    PageCount = result.Data.PageCount;
                    UpdatePaging();
                }
                else if (result.RequestError == RequestError.Forbidden)
                {
                    await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Only the current request resets the field and the indicator; every request
                // disposes its own source.
                if (newCancellationTokenSource.Equals(cancellationTokenSource))
                {
                    cancellationTokenSource = null;
                    IsRefreshing = false;
                }
                newCancellationTokenSource.Dispose();
            }
        }

    }
}
