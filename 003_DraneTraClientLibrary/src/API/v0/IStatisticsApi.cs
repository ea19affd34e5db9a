/*
 * Declares one call that fetches an organisation's usage statistics; includeHidden defaults to
 * true.
 */
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO.Statistics;

namespace DraneTra.ClientLibrary.API.v0
{
	public interface IStatisticsApi
	{
		Task<ApiRequestResult<StatisticsDto>> GetUsageStatisticsAsync(int organisationId, bool includeHidden = true, CancellationToken cancellationToken = default);

	}
}
