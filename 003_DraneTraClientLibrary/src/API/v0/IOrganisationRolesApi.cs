/*
 * Declares calls for an organisation's roles: add, get, paged list, update and delete. It also
 * declares GetPrivilegesAsync, which takes no organisation id and returns a plain list of
 * PrivilegeInfoDto rather than a page.
 */
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.OrganisationRoles;

namespace DraneTra.ClientLibrary.API.v0
{
	public interface IOrganisationRolesApi
	{
		Task<ApiRequestResult<OrganisationRoleDto>> AddOrganisationRoleAsync(int organisationId, AddOrganisationRoleDto dto, CancellationToken cancellationToken = default);
		Task<ApiRequestResult> DeleteOrganisationRoleAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		/// <summary>
		/// includePrivileges has no default, so each caller must decide on it.
		/// </summary>
		Task<ApiRequestResult<OrganisationRoleDto>> GetOrganisationRoleAsync(int organisationId, int id, bool includePrivileges, CancellationToken cancellationToken = default);
		/// <summary>
		/// includePrivileges comes before the optional paging arguments, whose defaults are page
		/// index 1 and 100 roles per page.
		/// </summary>
		Task<ApiRequestResult<PageDto<OrganisationRoleDto>>> GetOrganisationRolesAsync(int organisationId, bool includePrivileges, int pageIndex = 1, int pageSize = 100, System.Collections.Generic.IEnumerable<OrderByParameter> orderBy = null, CancellationToken cancellationToken = default);
		/// <summary>
		/// Adds search terms and an OrganisationRoleRequestFilter, both null by default.
		/// </summary>
		Task<ApiRequestResult<PageDto<OrganisationRoleDto>>> GetOrganisationRolesAsync(int organisationId, bool includePrivileges, int pageIndex = 1, int pageSize = 100, System.Collections.Generic.IEnumerable<OrderByParameter> orderBy = null, string searchTerms = null, OrganisationRoleRequestFilter filter = null, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<OrganisationRoleDto>> UpdateOrganisationRoleAsync(int organisationId, int id, UpdateOrganisationRoleDto dto, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<System.Collections.Generic.List<PrivilegeInfoDto>>> GetPrivilegesAsync(CancellationToken cancellationToken = default);
	}
}
