/*
 * Declares calls on organisations themselves, so each id argument names the organisation and no
 * separate organisation id is passed.
 */
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Organisations;

namespace DraneTra.ClientLibrary.API.v0
{
	public interface IOrganisationApi
	{
		/// <summary>
		/// Takes only the AddOrganisationDto and returns the OrganisationDto inside the result.
		/// </summary>
		Task<ApiRequestResult<OrganisationDto>> AddOrganisationAsync(AddOrganisationDto dto, CancellationToken cancellationToken = default);
		/// <summary>
		/// Returns the non-generic ApiRequestResult, with no payload.
		/// </summary>
		Task<ApiRequestResult> DeleteOrganisationAsync(int id, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<OrganisationDto>> GetOrganisationAsync(int id, CancellationToken cancellationToken = default);
		/// <summary>
		/// Defaults ask for page index 1 with 100 organisations and no ordering.
		/// </summary>
		Task<ApiRequestResult<PageDto<OrganisationDto>>> GetOrganisationsAsync(int pageIndex = 1, int pageSize = 100, System.Collections.Generic.IEnumerable<OrderByParameter> orderBy = null, CancellationToken cancellationToken = default);
		/// <summary>
		/// Adds search terms and an OrganisationRequestFilter, both null by default.
		/// </summary>
		Task<ApiRequestResult<PageDto<OrganisationDto>>> GetOrganisationsAsync(int pageIndex = 1, int pageSize = 100, System.Collections.Generic.IEnumerable<OrderByParameter> orderBy = null, string searchTerms = null, OrganisationRequestFilter filter = null, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<OrganisationDto>> UpdateOrganisationAsync(int id, UpdateOrganisationDto dto, CancellationToken cancellationToken = default);
	}
}
