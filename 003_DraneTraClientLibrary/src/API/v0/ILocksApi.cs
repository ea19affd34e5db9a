/*
 * Declares the client calls for an organisation's locks: get, paged list, add, update and delete,
 * plus hardware calls that request configuration or dispose data for one lock and validate or
 * invalidate a hardware change.
 */
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Locks;

namespace DraneTra.ClientLibrary.API.v0
{
	public interface ILocksApi
	{
		/// <summary>
		/// includeKeys has no default, so every caller must decide on it.
		/// </summary>
		Task<ApiRequestResult<LockDto>> GetLockAsync(int organisationId, int id, bool includeKeys, CancellationToken cancellationToken = default);
		/// <summary>
		/// includeKeys comes right after organisationId, ahead of the optional paging arguments,
		/// whose defaults are page index 1 and 100 locks per page.
		/// </summary>
		Task<ApiRequestResult<PageDto<LockDto>>> GetLocksAsync(int organisationId, bool includeKeys, int pageIndex = 1, int pageSize = 100, System.Collections.Generic.IEnumerable<OrderByParameter> orderBy = null, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<PageDto<LockDto>>> GetLocksAsync(int organisationId, bool includeKeys, int pageIndex = 1, int pageSize = 100, System.Collections.Generic.IEnumerable<OrderByParameter> orderBy = null, string searchTerms = null, LockRequestFilter filter = null, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<LockDto>> AddLockAsync(int organisationId, AddLockDto dto, CancellationToken cancellationToken = default);
		/// <summary>
		/// updateKeys is a required flag passed next to the UpdateLockDto rather than inside it.
		/// </summary>
		Task<ApiRequestResult<LockDto>> UpdateLockAsync(int organisationId, int id, UpdateLockDto dto, bool updateKeys, CancellationToken cancellationToken = default);
		Task<ApiRequestResult> DeleteLockAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<HardwareConfigurationDataDto>> RequestHardwareConfigurationAsync(int organisationId, int id, RequestHardwareConfigurationDataDto dto, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<HardwareDisposeDataDto>> RequestHardwareDisposeAsync(int organisationId, int id, RequestHardwareDisposeDataDto dto, CancellationToken cancellationToken = default);
		/// <summary>
		/// ValidateHardwareChangeAsync and InvalidateHardwareChangeAsync take the same
		/// ValidateHardwareChangeDto type and return only the result, with no payload.
		/// </summary>
		Task<ApiRequestResult> ValidateHardwareChangeAsync(int organisationId, int id, ValidateHardwareChangeDto dto, CancellationToken cancellationToken = default);
		Task<ApiRequestResult> InvalidateHardwareChangeAsync(int organisationId, int id, ValidateHardwareChangeDto dto, CancellationToken cancellationToken = default);
	}
}
