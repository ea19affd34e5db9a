/*
 * Usage counters for one organisation, as returned by StatisticsApi. It holds totals of users,
 * locks and access rights, plus activity counts split into day-wide buckets.
 */
namespace DraneTra.ClientLibrary.API.v0.DTO.Statistics
{
  public class StatisticsDto
  {
    public int UserCount { get; set; }
    public int ActiveUserCount { get; set; }
    public int LockCount { get; set; }
    public int ActiveAccessRightCount { get; set; }
    public int ExpiredAccessRightCount { get; set; }
    /// <summary>
    /// Seven buckets, each one day wide, running from 0–1 days back to 6–7 days back.
    /// </summary>
    public int ActivityLast0To1Days { get; set; }
    public int ActivityLast1To2Days { get; set; }
    public int ActivityLast2To3Days { get; set; }
    public int ActivityLast3To4Days { get; set; }
    public int ActivityLast4To5Days { get; set; }
    public int ActivityLast5To6Days { get; set; }
    public int ActivityLast6To7Days { get; set; }
  }
}
