/*
 * Drives a dashboard page that shows organisation usage counts, seven per-day activity bar charts,
 * two access-right donut charts and a list of recent lock access logs. OnNavigatedTo creates a
 * cancellation source, runs one refresh and starts a background loop that posts another refresh to
 * the main thread every five seconds. OnNavigatedFrom cancels that source. Each refresh loads
 * statistics, rebuilds the chart entries from the seven activity buckets, then loads a page of
 * access logs. The size and time window of that page depend on whether SelectDay has set a filter.
 * The IsRefreshing flag makes a refresh that starts while another is in progress return at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using Xamarin.Forms;
using bLockManager.Interfaces;
using Microcharts;
using SkiaSharp;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs;

namespace bLockManager.ViewModels
{
    public class DashboardViewModel : ViewModelBase
    {
        bool isRefreshing;
        int userCount;
        int activeUserCount;
        int lockCount;
        int activeAccessRightCount;
        int expiredAccessRightCount;
        string filterString = "";
        int activityLast0To1Days;
        int activityLast1To2Days;
        int activityLast2To3Days;
        int activityLast3To4Days;
        int activityLast4To5Days;
        int activityLast5To6Days;
        int activityLast6To7Days;
        int activityMaxValue;
        /// <summary>
        /// Local time of the last successful statistics load. It stays unchanged when a load fails.
        /// </summary>
        DateTime? refreshTime;
        readonly IStatisticsApi statisticsApi;
        readonly ILockAccessLogsApi lockAccessLogsApi;
        /// <summary>
        /// Task returned by Task.Run in OnNavigatedTo. OnNavigatedFrom awaits it, disposes it and
        /// clears it.
        /// </summary>
        Task refreshTask;
        /// <summary>
        /// A new source is created on every OnNavigatedTo. Its token goes to the refresh loop and
        /// to both API calls, so one Cancel stops all of them. RefreshCollectionAsync reads it
        /// without a null check, so OnNavigatedTo must run before any refresh.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Page size for the access-log request. Every refresh resets it to 25, or to
        /// ActivityMaxValue while a day filter is set, before it is used.
        /// </summary>
        int maxAccessLogCount = 50;

        public ISynchronizationService SynchronizationService { get; }

        public DelegateCommand NavHistory { get; set; }
        public DelegateCommand NavUsers { get; set; }
        public DelegateCommand NavLocks { get; set; }
        public DelegateCommand NavAccessRights { get; set; }

        DelegateCommand refreshCommand;
        /// <summary>
        /// Created lazily on first access and then reused.
        /// </summary>
        public DelegateCommand RefreshCommand => refreshCommand ?? (refreshCommand = new DelegateCommand(ExecuteRefreshCommand));

        DelegateCommand clearFilter;
        public DelegateCommand ClearFilter => clearFilter ?? (clearFilter = new DelegateCommand(ExecuteClearFilter));
        /// <summary>
        /// Time window for the access-log request, set by SelectDay. Null means no window. It stays
        /// in force for every later periodic refresh until ExecuteClearFilter resets it.
        /// </summary>
        LockAccessLogRequestFilter filter;
        /// <summary>
        /// Cleared and refilled in place rather than replaced, so bindings see the update through
        /// collection-change notifications.
        /// </summary>
        public ObservableCollection<LockAccessLogDto> AccessLog { get; }

        public int UserCount
        {
            get => userCount;
            private set => SetProperty(ref userCount, value);
        }

        public string FilterString
        {
            get => filterString;
            private set => SetProperty(ref filterString, value);
        }

        public int ActiveUserCount
        {
            get => activeUserCount;
            private set => SetProperty(ref activeUserCount, value);
        }

        public int LockCount
        {
            get => lockCount;
            private set => SetProperty(ref lockCount, value);
        }

        public int ActiveAccessRightCount
        {
            get => activeAccessRightCount;
            private set
            {
                // Notifies the computed total and both percentages only when the count really
                // changed, because those properties have no backing field of their own.
                if (SetProperty(ref activeAccessRightCount, value))
                {
                    RaisePropertyChanged(nameof(AccessRightCount));
                    RaisePropertyChanged(nameof(ExpiredAccessRightPercent));
                    RaisePropertyChanged(nameof(ActiveAccessRightPercent));
                }
            }
        }

        public int ActivityLast0To1Days
        {
            get => activityLast0To1Days;
            private set => SetProperty(ref activityLast0To1Days, value);
        }

        public int ActivityLast1To2Days
        {
            get => activityLast1To2Days;
            private set => SetProperty(ref activityLast1To2Days, value);
        }

        public int ActivityLast2To3Days
        {
            get => activityLast2To3Days;
            private set => SetProperty(ref activityLast2To3Days, value);
        }

        public int ActivityLast3To4Days
        {
            get => activityLast3To4Days;
            private set => SetProperty(ref activityLast3To4Days, value);
        }

        public int ActivityLast4To5Days
        {
            get => activityLast4To5Days;
            private set => SetProperty(ref activityLast4To5Days, value);
        }

        public int ActivityLast5To6Days
        {
            get => activityLast5To6Days;
            private set => SetProperty(ref activityLast5To6Days, value);
        }

        public int ActivityLast6To7Days
        {
            get => activityLast6To7Days;
            private set => SetProperty(ref activityLast6To7Days, value);
        }

        /// <summary>
        /// Largest of the seven activity buckets. It is the shared ceiling for every bar chart and,
        /// while filtered, the log page size.
        /// </summary>
        public int ActivityMaxValue
        {
            get => activityMaxValue;
            private set => SetProperty(ref activityMaxValue, value);
        }



        /// <summary>
        /// One list instance for the whole lifetime. Each successful refresh clears it and adds
        /// seven entries, and ActivityChart.Entries points at it.
        /// </summary>
        public List<ChartEntry> Entries { get; }

        /// <summary>
        /// Shows all seven buckets side by side. ActivityChart1 to ActivityChart7 each show one
        /// bucket, in order from the last 24 hours back to 144–168 hours.
        /// </summary>
        public Chart ActivityChart { get; }
        public Chart ActivityChart1 { get; }
        public Chart ActivityChart2 { get; }
        public Chart ActivityChart3 { get; }
        public Chart ActivityChart4 { get; }
        public Chart ActivityChart5 { get; }
        public Chart ActivityChart6 { get; }
        public Chart ActivityChart7 { get; }

        /// <summary>
        /// Each donut shows the active and expired percentages. They differ only in which slice
        /// gets the highlight colour.
        /// </summary>
        public Chart ArActiveChart { get; }
        public Chart ArExpiredChart { get; }

        public int ExpiredAccessRightCount
        {
            get => expiredAccessRightCount;
            private set
            {
                if (SetProperty(ref expiredAccessRightCount, value))
                {
                    RaisePropertyChanged(nameof(AccessRightCount));
                    RaisePropertyChanged(nameof(ExpiredAccessRightPercent));
                    RaisePropertyChanged(nameof(ActiveAccessRightPercent));
                }
            }
        }

        /// <summary>
        /// Total of both counts, derived on every read from the two fields.
        /// </summary>
        public int AccessRightCount => expiredAccessRightCount + activeAccessRightCount;
        public string ServerName {get; }

        /// <summary>
        /// Guarded against a zero total. With no access rights, the expired share is 0 and the
        /// active share is 100. Example: 3 expired of 12 gives 25.0 and 75.0.
        /// </summary>
        public double ExpiredAccessRightPercent => AccessRightCount == 0 ? 0: 100.0 * expiredAccessRightCount / AccessRightCount;
        public double ActiveAccessRightPercent => 100.0 - ExpiredAccessRightPercent;

        /// <summary>
        /// True while RefreshCollectionAsync runs, cleared in its finally block. A refresh
        /// requested meanwhile, whether by command, day selection or loop tick, is dropped rather
        /// than queued.
        /// </summary>
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }
        public DateTime? RefreshTime
        {
            get => refreshTime;
            private set => SetProperty(ref refreshTime, value);
        }

        public DelegateCommand<string> SelectDayCmd { get; }

        /// <summary>
        /// Throws ArgumentNullException for a null API or synchronization service. ServerName is
        /// read once here, so it does not change if the current user changes later.
        /// </summary>
        public DashboardViewModel(INavigationService navigationService, IPageDialogService dialogService, IStatisticsApi statisticsApi, ILockAccessLogsApi lockAccessLogsApi, ISynchronizationService synchronizationService) : base(navigationService, dialogService)
        {
            this.statisticsApi = statisticsApi ?? throw new ArgumentNullException(nameof(statisticsApi));
            this.lockAccessLogsApi = lockAccessLogsApi ?? throw new ArgumentNullException(nameof(lockAccessLogsApi));
            SynchronizationService = synchronizationService ?? throw new ArgumentNullException(nameof(synchronizationService));

            ServerName = SynchronizationService?.currentUser?.OrganisationName;

            AccessLog = new ObservableCollection<LockAccessLogDto>();

            NavHistory = new DelegateCommand(NavHistoryCmd);
            NavUsers = new DelegateCommand(NavUsersCmd);
            NavLocks = new DelegateCommand(NavLocksCmd);
            NavAccessRights = new DelegateCommand(NavAccessRightsCmd);

            Entries = new List<ChartEntry>();
            // Every bar chart gets the same settings. Animation is off, and BarAreaAlpha 0 makes
            // the area behind the bars fully transparent.
            ActivityChart = new BarChart { LabelOrientation = Orientation.Horizontal,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelTextSize = 30,
                IsAnimated = false,
                BarAreaAlpha=0 } ;

            ActivityChart1 = new BarChart { LabelOrientation = Orientation.Horizontal,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelTextSize = 30,
                IsAnimated = false,
                BarAreaAlpha = 0 };
            ActivityChart2 = new BarChart { LabelOrientation = Orientation.Horizontal,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelTextSize = 30,
                IsAnimated = false,
                BarAreaAlpha = 0 };
            ActivityChart3 = new BarChart { LabelOrientation = Orientation.Horizontal,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelTextSize = 30,
                IsAnimated = false,
                BarAreaAlpha = 0 };
            ActivityChart4 = new BarChart { LabelOrientation = Orientation.Horizontal,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelTextSize = 30,
                IsAnimated = false,
                BarAreaAlpha = 0 };
            ActivityChart5 = new BarChart { LabelOrientation = Orientation.Horizontal,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelTextSize = 30,
                IsAnimated = false,
                BarAreaAlpha = 0 };
            ActivityChart6 = new BarChart { LabelOrientation = Orientation.Horizontal,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelTextSize = 30,
                IsAnimated = false,
                BarAreaAlpha = 0 };
            ActivityChart7 = new BarChart { LabelOrientation = Orientation.Horizontal,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelTextSize = 30,
                IsAnimated = false,
                BarAreaAlpha = 0 };

            // HoleRadius is a fraction of the outer radius, so the ring is a quarter of the radius
            // thick.
            ArActiveChart = new DonutChart { HoleRadius=0.75f, IsAnimated = false };
            ArExpiredChart = new DonutChart { HoleRadius = 0.75f, IsAnimated = false };

            SelectDayCmd = new DelegateCommand<string>(SelectDay);
        }

        /// <summary>
        /// Runs on each navigation to the page. Any earlier source is replaced, not cancelled here.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            cancellationTokenSource = new CancellationTokenSource();
            // Not awaited. The loop's first tick also fires at once, and the IsRefreshing guard
            // drops it if this refresh is still running.
            RefreshCollectionAsync();
            refreshTask = Task.Run(() => ExecuteRefreshLoop(cancellationTokenSource.Token));
        }

        void ExecuteRefreshCommand()
        {
            RefreshCollectionAsync();
        }

        /// <summary>
        /// Each pass checks the token, then posts a refresh to the main thread, because the refresh
        /// changes bound properties and an ObservableCollection. BeginInvokeOnMainThread does not
        /// wait, so ticks come every five seconds whether or not the previous refresh finished.
        /// </summary>
        async void ExecuteRefreshLoop(CancellationToken cancellationToken)
        {
            while (true)
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    MainThread.BeginInvokeOnMainThread(() => RefreshCollectionAsync());
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception)
                {
                }
                // The delay does not take the token, so a cancel is noticed at the next pass, up
                // to five seconds after Cancel.
                await Task.Delay(5000); // 5s
            }
        }

        public override async void Destroy()
        {
        }

        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Cancelling also aborts any API call in progress, since both requests use this
                // source's token.
                cancellationTokenSource.Cancel();
                await refreshTask;
                refreshTask.Dispose();
                refreshTask = null;
            }
            catch
            {
                // In case OnNavigatedTo hasn't been called or was very fast...
            }
        }

        /// <summary>
        /// Returns the log list to the 25 newest entries with no time window.
        /// </summary>
        public void ExecuteClearFilter()
        {
            filter = null;
            FilterString = "";
            RefreshCollectionAsync();
        }

        /// <summary>
        /// Keys "0d" to "-6d" pick a 24-hour window k days back. Each key sets a label that matches
        /// the chart label, stores the filter and refreshes. Any other key changes nothing. The
        /// window is fixed at selection time, so later periodic refreshes reuse the same absolute
        /// bounds instead of sliding with the clock.
        /// </summary>
        public void SelectDay(string day)
        {
            DateTime utcNow = DateTime.UtcNow;
            DateTime before = utcNow.AddDays(0);
            DateTime after = utcNow.AddDays(-1);
            switch (day)
            {
                // Example for "-2d" (k=2): before = now−48h and after = now−72h, labelled "≤72h".
                case "0d":
                    FilterString = "≤24h";
                    before = utcNow.AddHours(0);
                    after = utcNow.AddHours(-24);
                    filter = new LockAccessLogRequestFilter()
                    {
                       Before=before,
                       After=after
                    };
                    // If a refresh is already running, this call returns at once. The new filter
                    // is then applied by the next loop tick.
                    RefreshCollectionAsync();
                    break;
                case "-1d":
                    FilterString = "≤48h";
                    before = utcNow.AddHours(-24);
                    after = utcNow.AddHours(-48);
                    filter = new LockAccessLogRequestFilter()
                    {
                        Before = before,
                        After = after
                    };
                    RefreshCollectionAsync();
                    break;
                case "-2d":
                    FilterString = "≤72h";
                    before = utcNow.AddHours(-48);
                    after = utcNow.AddHours(-72);
                    filter = new LockAccessLogRequestFilter()
                    {
                        Before = before,
                        After = after
                    };
                    RefreshCollectionAsync();
                    break;
                case "-3d":
                    FilterString = "≤96h";
                    before = utcNow.AddHours(-72);
                    after = utcNow.AddHours(-96);
                    filter = new LockAccessLogRequestFilter()
                    {
                        Before = before,
                        After = after
                    };
                    RefreshCollectionAsync();
                    break;
                case "-4d":
                    FilterString = "≤120h";
                    before = utcNow.AddHours(-96);
                    after = utcNow.AddHours(-120);
                    filter = new LockAccessLogRequestFilter()
                    {
                        Before = before,
                        After = after
                    };
                    RefreshCollectionAsync();
                    break;
                case "-5d":
                    FilterString = "≤144h";
                    before = utcNow.AddHours(-120);
                    after = utcNow.AddHours(-144);
                    filter = new LockAccessLogRequestFilter()
                    {
                        Before = before,
                        After = after
                    };
                    RefreshCollectionAsync();
                    break;
                case "-6d":
                    FilterString = "≤168h";
                    before = utcNow.AddHours(-144);
                    after = utcNow.AddHours(-168);
                    filter = new LockAccessLogRequestFilter()
                    {
                        Before = before,
                        After = after
                    };
                    RefreshCollectionAsync();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The leading slash makes this an absolute Prism navigation, which rebuilds the stack as
        /// MenuPage, NavigationPage and the target page. The other three navigation commands work
        /// the same way.
        /// </summary>
        private async void NavHistoryCmd()
        {
            await NavigationService.NavigateAsync("/MenuPage/NavigationPage/HistoryPage");
        }

        private async void NavUsersCmd()
        {
            await NavigationService.NavigateAsync("/MenuPage/NavigationPage/UsersPage");
        }

        private async void NavLocksCmd()
        {
            await NavigationService.NavigateAsync("/MenuPage/NavigationPage/LocksPage");
        }

        private async void NavAccessRightsCmd()
        {
            await NavigationService.NavigateAsync("/MenuPage/NavigationPage/AccessRightsPage");
        }

        /// <summary>
        /// Fetches statistics, updates counts and charts when that succeeds, then fetches the
        /// access-log page. The log fetch runs even when the statistics fetch failed, using the
        /// ActivityMaxValue left from the previous refresh.
        /// </summary>
        private async Task RefreshCollectionAsync()
        {
            if (IsRefreshing)
            {
                return;
            }
            var organisationId = SynchronizationService.currentUser?.OrganisationId;
            // Without a current user or organisation, nothing is fetched and IsRefreshing is never
            // set.
            if (organisationId == null) return;
            IsRefreshing = true;
            try
            {
                // Hidden items count toward the statistics only for an organisation owner. A
                // missing user counts as not an owner.
                var statResult = await statisticsApi.GetUsageStatisticsAsync(
                    organisationId: (int)organisationId,
                    includeHidden: SynchronizationService.currentUser?.IsOrganisationOwner ?? false,
                    cancellationToken: cancellationTokenSource.Token);
                // If the page was left during the request, this throws before any property
                // changes, so no half-updated dashboard is shown.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                if (statResult.Succeeded)
                {
                    UserCount = statResult.Data.UserCount;
                    ActiveUserCount = statResult.Data.ActiveUserCount;
                    LockCount = statResult.Data.LockCount;
                    ActiveAccessRightCount = statResult.Data.ActiveAccessRightCount;
                    ExpiredAccessRightCount = statResult.Data.ExpiredAccessRightCount;
                    ActivityLast0To1Days = statResult.Data.ActivityLast0To1Days;
                    ActivityLast1To2Days = statResult.Data.ActivityLast1To2Days;
                    ActivityLast2To3Days = statResult.Data.ActivityLast2To3Days;
                    ActivityLast3To4Days = statResult.Data.ActivityLast3To4Days;
                    ActivityLast4To5Days = statResult.Data.ActivityLast4To5Days;
                    ActivityLast5To6Days = statResult.Data.ActivityLast5To6Days;
                    ActivityLast6To7Days = statResult.Data.ActivityLast6To7Days;
                    var activityCounts = new List<int>()
                    {
                        ActivityLast0To1Days,
                        ActivityLast1To2Days,
                        ActivityLast2To3Days,
                        ActivityLast3To4Days,
                        ActivityLast4To5Days,
                        ActivityLast5To6Days,
                        ActivityLast6To7Days
                    };
                    // Example: buckets 3, 10, 0, 0, 5, 0, 0 give 10.
                    ActivityMaxValue = activityCounts.Max();
                    // Local time, unlike the UTC bounds used by SelectDay.
                    RefreshTime = DateTime.Now;

                    Entries.Clear();
                    // Highlight colour for bars and the emphasised donut slice. It falls back to
                    // the literal when the resource key is missing or is not a Color.
                    var customColor = SKColor.Parse("#424242");
                    try
                    {
                        customColor = SKColor.Parse(((Color)Application.Current.Resources["Scheme.Highlight.Base"]).ToHex());
                    }
                    catch
                    {
                        customColor = SKColor.Parse("#424242");
                    }

                    // Labels match the FilterString values set by SelectDay for the same bucket.
                    var entry = new ChartEntry(ActivityLast0To1Days)
                    {
                        Label = "≤24h",
                        ValueLabel = ActivityLast0To1Days.ToString(),
                        Color = customColor,
                        TextColor = SKColor.Parse("#424242")
                    };
                    var entry1 = new ChartEntry(ActivityLast1To2Days)
                    {
                        Label = "≤48h",
                        ValueLabel = ActivityLast1To2Days.ToString(),
                        Color = customColor,
                        TextColor = SKColor.Parse("#424242")
                    };
                    var entry2 = new ChartEntry(ActivityLast2To3Days)
                    {
                        Label = "≤72h",
                        ValueLabel = ActivityLast2To3Days.ToString(),
                        Color = customColor,
                        TextColor = SKColor.Parse("#424242")
                    };
                    var entry3 = new ChartEntry(ActivityLast3To4Days)
                    {
                        Label = "≤96h",
                        ValueLabel = ActivityLast3To4Days.ToString(),
                        Color = customColor,
                        TextColor = SKColor.Parse("#424242")
                    };
                    var entry4 = new ChartEntry(ActivityLast4To5Days)
                    {
                        Label = "≤120h",
                        ValueLabel = ActivityLast4To5Days.ToString(),
                        Color = customColor,
                        TextColor = SKColor.Parse("#424242")
                    };
                    var entry5 = new ChartEntry(ActivityLast5To6Days)
                    {
                        Label = "≤144h",
                        ValueLabel = ActivityLast5To6Days.ToString(),
                        Color = customColor,
                        TextColor = SKColor.Parse("#424242")
                    };
                    var entry6 = new ChartEntry(ActivityLast6To7Days)
                    {
                        Label = "≤168h",
                        ValueLabel = ActivityLast6To7Days.ToString(),
                        Color = customColor,
                        TextColor = SKColor.Parse("#424242")
                    };
                    Entries.Add(entry);
                    Entries.Add(entry1);
                    Entries.Add(entry2);
                    Entries.Add(entry3);
                    Entries.Add(entry4);
                    Entries.Add(entry5);
                    Entries.Add(entry6);
                    // Single-entry lists for the per-day charts. They share the entry objects
                    // added to Entries.
                    var entries0 = new List<ChartEntry>();
                    entries0.Add(entry);
                    var entries1 = new List<ChartEntry>();
                    entries1.Add(entry1);
                    var entries2 = new List<ChartEntry>();
                    entries2.Add(entry2);
                    var entries3 = new List<ChartEntry>();
                    entries3.Add(entry3);
                    var entries4 = new List<ChartEntry>();
                    entries4.Add(entry4);
                    var entries5 = new List<ChartEntry>();
                    entries5.Add(entry5);
                    var entries6 = new List<ChartEntry>();
                    entries6.Add(entry6);
                    // All eight bar charts share this ceiling so bar heights compare across the
                    // separate charts. With a maximum of 10, a bucket of 3 fills 30% of its
                    // chart's height in every chart.
                    ActivityChart.MaxValue = ActivityMaxValue;
                    ActivityChart.MinValue = 0;
                    ActivityChart.Entries = Entries;
                    ActivityChart1.MaxValue = ActivityMaxValue;
                    ActivityChart1.MinValue = 0;
                    ActivityChart1.Entries = entries0;
                    ActivityChart2.MaxValue = ActivityMaxValue;
                    ActivityChart2.MinValue = 0;
                    ActivityChart2.Entries = entries1;
                    ActivityChart3.MaxValue = ActivityMaxValue;
                    ActivityChart3.MinValue = 0;
                    ActivityChart3.Entries = entries2;
                    ActivityChart4.MaxValue = ActivityMaxValue;
                    ActivityChart4.MinValue = 0;
                    ActivityChart4.Entries = entries3;
                    ActivityChart5.MaxValue = ActivityMaxValue;
                    ActivityChart5.MinValue = 0;
                    ActivityChart5.Entries = entries4;
                    ActivityChart6.MaxValue = ActivityMaxValue;
                    ActivityChart6.MinValue = 0;
                    ActivityChart6.Entries = entries5;
                    ActivityChart7.MaxValue = ActivityMaxValue;
                    ActivityChart7.MinValue = 0;
                    ActivityChart7.Entries = entries6;
                    // Example: 75% active and 25% expired. This donut highlights the 75 slice, and
                    // ArExpiredChart highlights the 25 slice and lists it first.
                    var entryAr0 = new ChartEntry((float)ActiveAccessRightPercent)
                    {
                        Color = customColor
                    };
                    var entryAr1 = new ChartEntry((float)ExpiredAccessRightPercent)
                    {
                        Color = SKColor.Parse("#969595")
                    };
                    // Ceiling 100 so the two percentage slices, which sum to 100, fill the whole
                    // ring.
                    ArActiveChart.MaxValue = 100;
                    ArActiveChart.Entries = new[]
                    {
                        entryAr0,
                        entryAr1
                    };
                    var entryAr10 = new ChartEntry((float)ActiveAccessRightPercent)
                    {
                        Color = SKColor.Parse("#969595")
                    };
                    var entryAr11 = new ChartEntry((float)ExpiredAccessRightPercent)
                    {
                        Color = customColor
                    };
                    ArExpiredChart.MaxValue = 100;
                    ArExpiredChart.Entries = new[]
                    {
                        entryAr11,
                        entryAr10
                    };

                    // The chart properties return the same instances every time. Only these
                    // notifications make bound views redraw the changed entries.
                    RaisePropertyChanged(nameof(ActivityChart));
                    RaisePropertyChanged(nameof(ActivityChart1));
                    RaisePropertyChanged(nameof(ActivityChart2));
                    RaisePropertyChanged(nameof(ActivityChart3));
                    RaisePropertyChanged(nameof(ActivityChart4));
                    RaisePropertyChanged(nameof(ActivityChart5));
                    RaisePropertyChanged(nameof(ActivityChart6));
                    RaisePropertyChanged(nameof(ActivityChart7));
                    RaisePropertyChanged(nameof(ArActiveChart));
                    RaisePropertyChanged(nameof(ArExpiredChart));
                }

                // Unfiltered, the 25 newest logs are shown.
                maxAccessLogCount = 25;
                if (filter != null)
                {
                    // Filtered, the page size is the largest daily count. That value covers any
                    // single-day bucket, including the selected one. Example: maximum 40 requests
                    // 40 entries.
                    maxAccessLogCount = ActivityMaxValue;
                }

                // When all seven buckets are zero, no request is made and the list is emptied.
                if (maxAccessLogCount > 0)
                {
                    // Newest first, one page. Hidden logs are always included here, unlike the
                    // owner-only rule for statistics.
                    var lockAccessLogsResult = await lockAccessLogsApi.GetLockAccessLogsAsync(
                        organisationId: (int)organisationId,
                        pageIndex: 1,
                        pageSize: maxAccessLogCount,
                        orderBy: new List<OrderByParameter>()
                        {
                            new OrderByParameter("Timestamp", OrderByDirection.Descending)
                        },
                        includeHidden: true,
                        searchTerms: null,
                        filter: filter,
                        cancellationToken: cancellationTokenSource.Token
                        );
                    // Leaving the page during the request throws here, before AccessLog is
                    // touched.
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();
                    if (lockAccessLogsResult.Succeeded)
                    {
                        // A failed request keeps the previous list. A successful one replaces it
                        // entirely.
                        AccessLog.Clear();
                        foreach (LockAccessLogDto dto in lockAccessLogsResult.Data.Content)
                        {
                            AccessLog.Add(dto);
                        }
                    }
                }
                else
                {
                    AccessLog.Clear();
                }

            }
            finally
            {
                // Always releases the guard, even after a cancellation or API exception, so later
                // refreshes can run.
                IsRefreshing = false;
            }
        }
    }
}
