/*
 * Declares lock access calls that take no organisation id: requesting a key from a RequestKeyDto,
 * and fetching offline access data as a plain list rather than a page.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccess;

namespace DraneTra.ClientLibrary.API.v0
{
	public interface ILockAccessApi
	{
		Task<ApiRequestResult<LockAccessDto>> RequestKeyAsync(RequestKeyDto dto, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<List<OfflineAccessLockDto>>> RequestOfflineAccessDataAsync(CancellationToken cancellationToken = default);

	}
}
