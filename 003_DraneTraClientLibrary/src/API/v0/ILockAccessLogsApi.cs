/*
 * Declares calls to read an organisation's lock access logs, either one by id or in pages, and to
 * add a log entry; no update or delete call is declared.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs;

namespace DraneTra.ClientLibrary.API.v0
{
	public interface ILockAccessLogsApi
	{
		Task<ApiRequestResult<LockAccessLogDto>> GetLockAccessLogAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		/// <summary>
		/// Defaults ask for page index 1, 100 entries per page, no ordering and includeHidden true.
		/// </summary>
		Task<ApiRequestResult<PageDto<LockAccessLogDto>>> GetLockAccessLogsAsync(int organisationId, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, bool includeHidden = true, CancellationToken cancellationToken = default);
		/// <summary>
		/// Adds search terms and a LockAccessLogRequestFilter, both null by default.
		/// </summary>
		Task<ApiRequestResult<PageDto<LockAccessLogDto>>> GetLockAccessLogsAsync(int organisationId, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, bool includeHidden = true, string searchTerms = null, LockAccessLogRequestFilter filter = null, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<LockAccessLogDto>> AddLockAccessLogAsync(int organisationId, AddLockAccessLogDto dto, CancellationToken cancellationToken = default);

	}
}
