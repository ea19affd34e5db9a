/*
 * Holds usage statistics of the current user's organisation as bindable properties and refreshes
 * them from the statistics API. setCurrentUser must be called before RefreshStatisticsAsync;
 * otherwise the refresh returns without doing anything. A refresh writes the fetched counts
 * through private setters, which raise change notifications. The access-right setters also
 * announce the derived total and percentage properties, which have no backing fields of their own.
 * IsRefreshing marks a running refresh and keeps a second call from starting another.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using bLockManager.Interfaces;
using DraneTra.ClientLibrary.API.v0;
using Prism.Mvvm;

namespace bLockManager.Services
{
    public class StatisticService : BindableBase, IStatisticService
    {
        #region ::Fields::

        private readonly IStatisticsApi statisticsApi;
        private bool isRefreshing;

        private int userCount;
        private int activeUserCount;

        private int lockCount;

        private int activeAccessRightCount;
        private int expiredAccessRightCount;

        private CancellationTokenSource cancellationTokenSource;

        public ICurrentUser currentUser { get; set; }
        #endregion ::Fields::

        #region ::Properties::

        public int UserCount
        {
            get => this.userCount;
            private set => this.SetProperty(ref this.userCount, value);
        }

        public int ActiveUserCount
        {
            get => this.activeUserCount;
            private set => this.SetProperty(ref this.activeUserCount, value);
        }

        public int LockCount
        {
            get => this.lockCount;
            private set => this.SetProperty(ref this.lockCount, value);
        }

        public int ActiveAccessRightCount
        {
            get => this.activeAccessRightCount;
            private set
            {
                // SetProperty returns true only when the value actually changed, and only then are
                // the three computed properties announced. Bindings would not otherwise learn that
                // those values changed.
                if (this.SetProperty(ref this.activeAccessRightCount, value))
                {
                    this.RaisePropertyChanged(nameof(this.AccessRightCount));
                    this.RaisePropertyChanged(nameof(this.ExpiredAccessRightPercent));
                    this.RaisePropertyChanged(nameof(this.ActiveAccessRightPercent));
                }
            }
        }

        public int ExpiredAccessRightCount
        {
            get => this.expiredAccessRightCount;
            private set
            {
                if (this.SetProperty(ref this.expiredAccessRightCount, value))
                {
                    this.RaisePropertyChanged(nameof(this.AccessRightCount));
                    this.RaisePropertyChanged(nameof(this.ExpiredAccessRightPercent));
                    this.RaisePropertyChanged(nameof(this.ActiveAccessRightPercent));
                }
            }
        }

        public int AccessRightCount => this.expiredAccessRightCount + this.activeAccessRightCount;

        public double ExpiredAccessRightPercent
        {
            get
            {
                // With no access rights the expired share is 0, which makes
                // ActiveAccessRightPercent 100. Example: 3 expired and 9 active give 3 / 12 * 100
                // = 25 percent expired and 75 percent active.
                if (this.AccessRightCount == 0)
                {
                    return 0;
                }

                return ((double)this.expiredAccessRightCount / this.AccessRightCount) * 100;
            }
        }

        public double ActiveAccessRightPercent => 100 - this.ExpiredAccessRightPercent;

        public bool IsRefreshing
        {
            get => this.isRefreshing;
            set => this.SetProperty(ref this.isRefreshing, value);
        }
        #endregion ::Properties::

        #region ::Constructors::

        public StatisticService(IStatisticsApi statisticsApi)
        {
            this.statisticsApi = statisticsApi ?? throw new ArgumentNullException(nameof(statisticsApi));
        }

        public void setCurrentUser(ICurrentUser currentUser)
        {
            this.currentUser = currentUser;
        }

        #endregion ::Constructors::

        #region ::Methods::

        public async Task RefreshStatisticsAsync()
        {
            // A call made while a refresh is running returns at once instead of waiting for that
            // refresh.
            if (this.IsRefreshing)
            {
                return;
            }
            int organisationId;
            // OrganisationId is assigned to an int, so this comparison is null only when no
            // current user is set. In that case the refresh is skipped and IsRefreshing stays
            // false.
            if (this.currentUser?.OrganisationId != null)
            {
                organisationId = this.currentUser.OrganisationId;
            }
            else
            {
                return;
            }

            this.IsRefreshing = true;
            this.cancellationTokenSource = new CancellationTokenSource();
            try
            {
                var result = await this.statisticsApi.GetUsageStatisticsAsync(organisationId, this.currentUser?.IsOrganisationOwner ?? false, this.cancellationTokenSource.Token);
                // The token from this refresh's own source is checked again after the call
                // returns, before any property is written.
                this.cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // On a failed result the previous counts are kept unchanged.
                if (result.Succeeded)
                {
                    this.UserCount = result.Data.UserCount;
                    this.ActiveUserCount = result.Data.ActiveUserCount;

                    this.LockCount = result.Data.LockCount;

                    this.ActiveAccessRightCount = result.Data.ActiveAccessRightCount;
                    this.ExpiredAccessRightCount = result.Data.ExpiredAccessRightCount;
                }
            }
            finally
            {
                // Also runs when the API call throws, so IsRefreshing is reset and later refreshes
                // can start. The exception itself still propagates to the caller.
                this.cancellationTokenSource = null;
                this.IsRefreshing = false;
            }
        }
        #endregion ::Methods::
    }
}
