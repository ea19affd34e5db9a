/*
 * Declares the user calls within an organisation: reads, add, update and delete, role assignment,
 * hide and unhide, enable and disable, and resending an invitation. Each takes the organisation id
 * and a user id, except GetMeAsync, which takes neither, and the list and add calls, which take no
 * user id.
 */
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Users;

namespace DraneTra.ClientLibrary.API.v0
{
	public interface IUsersApi
	{
		/// <summary>
		/// includeOrganisationRoles has no default, so every caller must decide on it.
		/// </summary>
		Task<ApiRequestResult<UserDto>> GetUserAsync(int organisationId, int id, bool includeOrganisationRoles, CancellationToken cancellationToken = default);
		/// <summary>
		/// Defaults ask for page index 1, 100 users, no ordering and includeHidden true.
		/// </summary>
		Task<ApiRequestResult<PageDto<UserDto>>> GetUsersAsync(int organisationId, bool includeOrganisationRoles, int pageIndex = 1, int pageSize = 100, System.Collections.Generic.IEnumerable<OrderByParameter> orderBy = null, bool includeHidden = true, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<PageDto<UserDto>>> GetUsersAsync(int organisationId, bool includeOrganisationRoles, int pageIndex = 1, int pageSize = 100, System.Collections.Generic.IEnumerable<OrderByParameter> orderBy = null, bool includeHidden = true, string searchTerms = null, UserRequestFilter filter = null, CancellationToken cancellationToken = default);
		/// <summary>
		/// Takes no organisation or user id and returns a MeDto rather than a UserDto.
		/// </summary>
		Task<ApiRequestResult<MeDto>> GetMeAsync(CancellationToken cancellationToken = default);
		Task<ApiRequestResult<UserDto>> AddUserAsync(int organisationId, CreateUserDto dto, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<UserDto>> UpdateUserAsync(int organisationId, int id, UpdateUserDto dto, CancellationToken cancellationToken = default);
		Task<ApiRequestResult> DeleteUserAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		/// <summary>
		/// Role assignment and the hide, enable and invitation calls below return only the result,
		/// with no payload.
		/// </summary>
		Task<ApiRequestResult> SetOrganisationRolesAsync(int organisationId, int id, SetOrganisationRolesDto dto, CancellationToken cancellationToken = default);
		Task<ApiRequestResult> HideUserAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		Task<ApiRequestResult> UnhideUserAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		Task<ApiRequestResult> EnableUserAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		Task<ApiRequestResult> DisableUserAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		Task<ApiRequestResult> ResendInvitationToUserAsync(int organisationId, int id, CancellationToken cancellationToken = default);
	}
}
