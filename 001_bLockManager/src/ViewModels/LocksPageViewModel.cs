/*
 * Loads the current user's organisation locks one page at a time into an observable collection,
 * either unfiltered or filtered by the search text. RefreshCollectionAsync and SearchCommand share
 * one pattern: a new load cancels the running one through the shared cancellation source, and only
 * the load that is still current clears IsRefreshing. Refresh, arrival at the page and page
 * changes go to the search path while search text is present, and to the unfiltered path
 * otherwise. Editing the search text resets paging to page 1, and clearing it after a filtered
 * load brings back the full list.
 */
using bLockManager.Data;
using bLockManager.Interfaces;
using bLockManager.Services;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.Locks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace bLockManager.ViewModels
{
    public class LocksPageViewModel : ResourceCollectionViewModelBase
    {
        private readonly ILocksApi locksApi;
        private bool isRefreshing;
        /// <summary>
        /// True while Locks holds search results and false after an unfiltered load; it decides
        /// whether clearing the search text reloads the full list.
        /// </summary>
        private bool isFiltered;
        private string searchString = "";
        /// <summary>
        /// Search text as it was before the latest change, compared in SearchStringChanged to
        /// detect the moment the text becomes empty.
        /// </summary>
        private string oldSearchString = "";
        /// <summary>
        /// Source of the load that is current; replaced by each new load and set back to null when
        /// that load ends or is superseded.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationTokenSource;
        private DelegateCommand refreshCommand;
        private DelegateCommand addCommand;
        private DelegateCommand searchCommand;

        public IStatisticService statisticService { get; set; }

        public ICurrentUser currentUser { get; set; }


        public ObservableCollection<LockDto> Locks { get; } = new ObservableCollection<LockDto>();

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { SetProperty(ref isRefreshing, value); }
        }

        public string SearchString
        {
            get
            {
                return searchString;
            }

            set
            {
                // Prism's SetProperty calls SearchStringChanged only when the new value differs
                // from the stored one.
                SetProperty(ref searchString, value, SearchStringChanged);
            }
        }


        public DelegateCommand RefreshCommand =>
            refreshCommand ?? (refreshCommand = new DelegateCommand(ExecuteRefreshCommand));

        public DelegateCommand AddCommand =>
            addCommand ?? (addCommand = new DelegateCommand(ExecuteAddCommand));

        public DelegateCommand<LockDto> SelectLockCmd { get; }

        public LocksPageViewModel(INavigationService navigationService, IStatisticService statisticService, IPageDialogService dialogService,
            ILocksApi locksApi, ISynchronizationService synchronizationService) :base(navigationService, dialogService)
        {
            this.statisticService = statisticService ?? throw new ArgumentNullException(nameof(statisticService));
            // Fails with a plain Exception when either the synchronization service or its current
            // user is null, since every load needs the user's organisation id.
            currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");
            this.locksApi = locksApi ?? throw new ArgumentNullException(nameof(locksApi));

            SelectLockCmd = new DelegateCommand<LockDto>(SelectCmd);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reloads on each arrival at the page: the full list when the search box is blank or
            // whitespace, otherwise the search with the current text.
            if (string.IsNullOrWhiteSpace(SearchString))
                RefreshCollectionAsync();
            else
            {
                try
                {
                    SearchCommand.Execute(SearchString);
                }
                catch
                {
                    //if no search results are found the binding will throw a NotSupportedException, which can be ignored
                }
            }
        }

        private async void ExecuteAddCommand()
        {
            await NavigationService.NavigateAsync("LockAdd");
        }

        private async void SelectCmd(LockDto selectedLock)
        {       
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("lockId", selectedLock.LockId);
            await NavigationService.NavigateAsync("LockDetails", parameters);
        }
            private void ExecuteRefreshCommand()
        {
            if (string.IsNullOrWhiteSpace(SearchString))
                RefreshCollectionAsync();
            else
            {
                try
                {
                    SearchCommand.Execute(SearchString);
                }
                catch
                {
                    //if no search results are found the binding will throw a NotSupportedException, which can be ignored
                }
            }
        }

        private void ExecuteNavigateToCommand(int? pageIndex)
        {
            // A null page index leaves the list unchanged.
            if (pageIndex.HasValue)
                RefreshCollectionAsync(pageIndex.Value);
        }

        public void ExecuteSearchCommand()
        {
        }

        public void SearchStringChanged()
        {
            // Any edit of the search text restarts paging at page 1, so the next search begins
            // with the first page of results.
            PageIndex = 1;
            // Example: old text "door", new text "" and a filtered list on screen reload the full
            // list; typing into blank text, or clearing text that was never searched, reloads
            // nothing.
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
                // A new Command is built on each read of the property, and Execute returns once
                // the async body reaches its first await.
                return new Command<string>(async (query) =>
                {
                    // A load already in flight is cancelled and dropped as current, so its results
                    // cannot replace those of this one.
                    if (IsRefreshing)
                    {
                        cancellationTokenSource?.Cancel();
                        cancellationTokenSource = null;
                    }
                    var cts = new System.Threading.CancellationTokenSource();
                    var cancellationToken = cts.Token;
                    cancellationTokenSource = cts;
                    IsRefreshing = true;
                    try
                    {
                        // The query is sent with the current PageIndex, PageSize and sort order,
                        // so callers set PageIndex before executing.
                        var result = await locksApi.GetLocksAsync(currentUser.OrganisationId, false, PageIndex, PageSize, OrderByParameter, query, null, cancellationToken);
                        // Throws if this load was cancelled while awaiting, so a late answer is
                        // discarded instead of overwriting the newer load's items.
                        cancellationToken.ThrowIfCancellationRequested();

                        if (result.Succeeded)
                        {
                            // On success the list is replaced with this page and marked as
                            // filtered, and page index and count are taken from the server
                            // response before paging is updated.
                            ResultCount = result.Data.Total;

                            Locks.Clear();
                            isFiltered = true;
                            foreach (var item in result.Data.Content)
                                Locks.Add(item);

                            PageIndex = result.Data.PageIndex;
                            PageCount = result.Data.PageCount;

                            UpdatePaging();
                        }
                        
                        else if (result.RequestError == RequestError.Forbidden)
                        {
                            await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                        }
                        else
                            await DialogService.DisplayAlertAsync("Error","The required resources could not be loaded","OK");
                    }
                    catch (OperationCanceledException)
                    {
                        //new task will be created
                    }
                    finally
                    {
                        // Only the load still registered as current ends the refresh state.
                        // Example: load A runs, load B starts, cancels A and becomes current; A's
                        // finally sees B, so IsRefreshing stays true until B finishes.
                        if (cts.Equals(cancellationTokenSource))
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
            // With search text present the request goes to the search path, storing the requested
            // page first because the search reads PageIndex.
            if (!string.IsNullOrWhiteSpace(SearchString))
            {
                try
                {
                    if (newPageIndex != null)
                        PageIndex = newPageIndex.Value;
                    SearchCommand.Execute(SearchString);
                }
                catch (Exception e)
                {
                    //if no search results are found the binding will throw a NotSupportedException, which can be ignored
                }

                return;
            }

            if (IsRefreshing)
            {
                cancellationTokenSource?.Cancel();
                cancellationTokenSource = null;
            }
            var cts = new System.Threading.CancellationTokenSource();
            var cancellationToken = cts.Token;
            cancellationTokenSource = cts;
            IsRefreshing = true;
            try
            {
                // A requested page takes precedence over the stored PageIndex, and this call
                // carries no search text.
                var result = await locksApi.GetLocksAsync(currentUser.OrganisationId, false, newPageIndex ?? PageIndex, PageSize, OrderByParameter, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                if (result.Succeeded)
                {
                    ResultCount = result.Data.Total;

                    Locks.Clear();
                    // Marking the list unfiltered means that clearing the search text later does
                    // not trigger a second reload.
                    isFiltered = false;
                    foreach (var item in result.Data.Content)
                        Locks.Add(item);

                    PageIndex = result.Data.PageIndex;
                    PageCount = result.Data.PageCount;

                    UpdatePaging();
                }
                else if(result.RequestError==RequestError.Forbidden)
                {
                    await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                }
                else
                    await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");

            }
            catch (OperationCanceledException)
            {
                //new task will be created
            }
            finally
            {
                // As in SearchCommand, a superseded load leaves IsRefreshing to the load that
                // replaced it.
                if (cts.Equals(cancellationTokenSource))
                {
                    cancellationTokenSource = null;
                    IsRefreshing = false;
                }
                cts.Dispose();
            }
        }
    }
}
