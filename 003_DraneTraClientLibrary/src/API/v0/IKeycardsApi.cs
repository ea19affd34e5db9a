/*
 * Declares the client calls for an organisation's keycards, with the same add, get, paged list,
 * update and delete shape as the keycard template calls and results wrapped in ApiRequestResult.
 */
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Keycards;

namespace DraneTra.ClientLibrary.API.v0
{
	public interface IKeycardsApi
	{
		Task<ApiRequestResult<KeycardDto>> AddKeycardAsync(int organisationId, AddKeycardDto dto, CancellationToken cancellationToken = default);
		Task<ApiRequestResult> DeleteKeycardAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<KeycardDto>> GetKeycardAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		/// <summary>
		/// includeHidden defaults to true and sits after orderBy, so passing it positionally also
		/// means passing the paging and ordering arguments; otherwise give it by name.
		/// </summary>
		Task<ApiRequestResult<PageDto<KeycardDto>>> GetKeycardsAsync(int organisationId, int pageIndex = 1, int pageSize = 100, System.Collections.Generic.IEnumerable<OrderByParameter> orderBy = null, bool includeHidden = true, CancellationToken cancellationToken = default);
		/// <summary>
		/// Adds search terms and a KeycardRequestFilter, both null by default.
		/// </summary>
		Task<ApiRequestResult<PageDto<KeycardDto>>> GetKeycardsAsync(int organisationId, int pageIndex = 1, int pageSize = 100, System.Collections.Generic.IEnumerable<OrderByParameter> orderBy = null, bool includeHidden = true, string searchTerms = null, KeycardRequestFilter filter = null, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<KeycardDto>> UpdateKeycardAsync(int organisationId, int id, UpdateKeycardDto dto, CancellationToken cancellationToken = default);
	}
}
