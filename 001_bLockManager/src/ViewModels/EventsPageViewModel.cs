/*
 * Shows one page of the organisation's event logs in Logs, either unfiltered or filtered by
 * SearchString, and turns a tapped link key into navigation to a user, lock, role or access-right
 * detail page. RefreshCollectionAsync and SearchCommand are the two loaders. Navigation,
 * pull-to-refresh, clearing the search box and page changes all pick the search path when
 * SearchString is non-blank and the plain path otherwise. Both loaders share
 * cancellationTokenSource and IsRefreshing, so starting a load cancels the one in flight.
 * isFiltered records which loader last filled the list.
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
using DraneTra.ClientLibrary.API.v0.DTO.Logs;
using bLockManager.Interfaces;

namespace bLockManager.ViewModels
{
    public class EventsPageViewModel : ResourceCollectionViewModelBase
    {
        private readonly ILogsApi logsApi;
        public ICurrentUser currentUser { get; set; }

        /// <summary>
        /// Replaced as a whole on each successful load: cleared, then refilled with the page the
        /// server returned.
        /// </summary>
        public ObservableCollection<LogDto> Logs { get; } = new ObservableCollection<LogDto>();

        private bool isRefreshing = false;
        public DelegateCommand<string> SelectCmd { get; }

        public DelegateCommand RefreshCommand => refreshCommand ?? (refreshCommand = new DelegateCommand(ExecuteRefreshCommand));


        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        /// <summary>
        /// Prism's SetProperty runs SearchStringChanged only when the value actually differs, and
        /// after the new value is stored, so the callback sees the new SearchString.
        /// </summary>
        public string SearchString { get => searchString; set
            => SetProperty(ref searchString, value, SearchStringChanged); }
        string searchString = "";
        /// <summary>
        /// Last value seen by SearchStringChanged, kept to detect the moment the search box goes
        /// from text to blank.
        /// </summary>
        private string oldSearchString="";
        /// <summary>
        /// True when Logs holds search results and false after an unfiltered load; a failed or
        /// cancelled load leaves it as it was.
        /// </summary>
        private bool isFiltered;

        /// <summary>
        /// Source for the load currently in flight, or null when none; each loader installs its
        /// own, and only the loader still owning it clears it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        private DelegateCommand refreshCommand;

        public EventsPageViewModel(INavigationService navigationService, IPageDialogService dialogService,
            ILogsApi logsApi, ISynchronizationService synchronizationService)
            : base(navigationService, dialogService)
        {

            // Construction fails without a current user, because every load needs
            // currentUser.OrganisationId.
            this.currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");
            this.logsApi = logsApi ?? throw new ArgumentNullException(nameof(logsApi));
            SelectCmd = new DelegateCommand<string>(SelectNavCmd);
            // The default ordering is set once here; OnNavigatedTo does not reset it, so a sort
            // chosen on the page survives later visits.
            OrderByPropertyName = "Timestamp";
            OrderByDirection = OrderByDirection.Ascending;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reloads on each arrival; a search left in the box is re-run rather than replaced by
            // the unfiltered list.
            if (string.IsNullOrWhiteSpace(SearchString))
            {
                // The returned task is not awaited, so the load carries on while navigation
                // completes.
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
        /// Only a non-null page index triggers a reload, and it goes through RefreshCollectionAsync
        /// so the search text is still honoured.
        /// </summary>
        private void ExecuteNavigateToCommand(int? pageIndex)
        {
            if (pageIndex is object)
            {
                RefreshCollectionAsync(pageIndex);
            }
        }


        /// <summary>
        /// A link key is a type prefix followed by a numeric id: "u" user, "l" lock, "or" role,
        /// "ar" access right. For example "or7" sends roleId 7 to RoleDetails. A blank key or a
        /// non-numeric id shows the error alert; a key with any other prefix does nothing.
        /// </summary>
        private async void SelectNavCmd(string linkKey)
        {
            if (string.IsNullOrWhiteSpace(linkKey))
            {
                await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                return ;
            }
            // One-letter prefixes strip a single character before parsing; the "or" and "ar"
            // branches below strip two.
            if (linkKey.StartsWith("u"))
            {

                if (int.TryParse(linkKey.Substring(1), out int id))
                {
                    var par = new NavigationParameters();
                    par.Add("userId", id);
                    await NavigationService.NavigateAsync("UserDetails", par);
                    return;
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                    return;
                }
            }
            if (linkKey.StartsWith("l"))
            {
                if (int.TryParse(linkKey.Substring(1), out int id))
                {
                    var par = new NavigationParameters();
                    par.Add("lockId", id);
                    await NavigationService.NavigateAsync("LockDetails", par);
                    return;
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                    return;
                }
            }
            if (linkKey.StartsWith("or"))
            {
                if (int.TryParse(linkKey.Substring(2), out int id))
                {
                    var par = new NavigationParameters();
                    par.Add("roleId", id);
                    await NavigationService.NavigateAsync("RoleDetails", par);
                    return;
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                    return;
                }
            }
            if (linkKey.StartsWith("ar"))
            {
                if (int.TryParse(linkKey.Substring(2), out int id))
                {
                    var par = new NavigationParameters();
                    par.Add("accessRightId", id);
                    await NavigationService.NavigateAsync("AccessRightDetails", par);
                    return;
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                    return;
                }
            }
        }


        /// <summary>
        /// Any text change returns to page 1. Only a change from non-blank to blank text while
        /// search results are shown reloads at once. For example, "door" cleared to "" with
        /// isFiltered true restores the unfiltered first page. New text does not load anything
        /// until SearchCommand runs.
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
        /// Each read builds a new Command whose handler loads the current PageIndex of logs
        /// matching the query. It takes no page argument, so PageIndex must be set before Execute.
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                return new Command<string>(async (query) =>
                {
                    // stop if in progress
                    if (IsRefreshing)
                    {
                        // Cancelling the previous source makes that handler drop its result at the
                        // cancellation check after its await.
                        cancellationTokenSource?.Cancel();
                        cancellationTokenSource = null;
                    }

                    var newCancellationTokenSource = new CancellationTokenSource();
                    var cancellationToken = newCancellationTokenSource.Token;
                    cancellationTokenSource = newCancellationTokenSource;

                    IsRefreshing = true;
                    try
                    {
                        var result = await logsApi.GetLogsAsync(currentUser.OrganisationId, this.PageIndex, PageSize, this.OrderByParameter, query, null, cancellationToken);
                        // A superseded request can still return data; this throw keeps its stale
                        // page out of Logs.
                        cancellationToken.ThrowIfCancellationRequested();
                        if (result.Succeeded)
                        {
                            ResultCount = result.Data.Total;
                            Logs.Clear();
                            isFiltered = true;
                            foreach (var item in result.Data.Content)
                            {
                                Logs.Add(item);
                            }
                            // The server's page index and page count replace the local ones, so a
                            // requested page is corrected to whatever page the server actually
                            // returned.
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
                        // Only the request that is still current clears the field and the refresh
                        // indicator. A cancelled request that finishes late leaves the newer
                        // request's IsRefreshing untouched, and every request disposes its own
                        // source either way.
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
        /// With search text present, the load is handed to SearchCommand after PageIndex is moved,
        /// because that handler reads PageIndex rather than a parameter.
        /// </summary>
        protected override async Task RefreshCollectionAsync(int? newPageIndex = null)
        {
            if (!string.IsNullOrWhiteSpace(SearchString))
            {
                try
                {
                    if (newPageIndex.HasValue)
                        this.PageIndex = newPageIndex.Value;
                    // Execute starts the async handler and returns at its first await, so this
                    // method finishes before the search does.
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
            try
            {
                // A null newPageIndex falls back to the current PageIndex; PageIndex itself is
                // updated only from the server's reply.
                var result = await logsApi.GetLogsAsync(currentUser.OrganisationId, newPageIndex ?? PageIndex, PageSize, OrderByParameter, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                if (result.Succeeded)
                {
                    ResultCount = result.Data.Total;
                    Logs.Clear();
                    isFiltered = false;
                    foreach (var item in result.Data.Content)
                    {
                        Logs.Add(item);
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
