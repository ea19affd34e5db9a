/*
 * Declares read-only calls for an organisation's logs: one LogDto by id, or pages of them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Logs;

namespace DraneTra.ClientLibrary.API.v0
{
	public interface ILogsApi
	{
		Task<ApiRequestResult<LogDto>> GetLogAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		/// <summary>
		/// Defaults ask for page index 1 with 100 logs and no ordering; unlike several other list
		/// calls there is no includeHidden flag.
		/// </summary>
		Task<ApiRequestResult<PageDto<LogDto>>> GetLogsAsync(int organisationId, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, CancellationToken cancellationToken = default);
		/// <summary>
		/// Adds search terms and a LogRequestFilter, both null by default.
		/// </summary>
		Task<ApiRequestResult<PageDto<LogDto>>> GetLogsAsync(int organisationId, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, string searchTerms = null, LogRequestFilter filter = null, CancellationToken cancellationToken = default);
	}
}
