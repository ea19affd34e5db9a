using bLockManager.Interfaces;
using System.Threading.Tasks;

namespace bLockManager.Services
{
  /// <summary>
  /// Statistics for the current user's organisation, filled in by RefreshStatisticsAsync.
  /// </summary>
  public interface IStatisticService
  {
    int AccessRightCount { get; }
    int ActiveAccessRightCount { get; }
    /// <summary>
    /// Percent values come from the matching counts; with zero access rights no meaningful
    /// percentage exists.
    /// </summary>
    double ActiveAccessRightPercent { get; }
    int ActiveUserCount { get; }
    ICurrentUser currentUser { get; set; }
    int ExpiredAccessRightCount { get; }
    double ExpiredAccessRightPercent { get; }
    /// <summary>
    /// True while a refresh runs, so views can show progress and avoid starting a second refresh.
    /// </summary>
    bool IsRefreshing { get; set; }
    int LockCount { get; }
    int UserCount { get; }

    void setCurrentUser(ICurrentUser currentUser);

    /// <summary>
    /// 
    /// </summary>
    /// <returns>This method starts a Task which requests statistics. When completed the properties are set accordingly.</returns>
    Task RefreshStatisticsAsync();
  }
}
