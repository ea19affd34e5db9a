using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.AccessRights;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DraneTra.ClientLibrary.API.v0
{
    /// <summary>
    /// Access right operations, each limited to one organisation by organisationId.
    /// </summary>
    public interface IAccessRightsApi
    {
        /// <summary>
        /// Get a access reight specified by Url parameter while querying the server.
        /// </summary>
        /// <returns>Returns the request result indicating the operation status and, if any, the data retrieved from the server.</returns>
        Task<ApiRequestResult<AccessRightDto>> GetAccessRightAsync(
            int organisationId,
            int id,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get a paged list of access rights, querying the server with the given parameters.
        /// </summary>
        /// <param name="pageIndex">Index of the page to retrieve</param>
        /// <param name="pageSize">Amount of entries per page</param>
        /// <param name="orderBy">Optional orderby statements for sorting the list of access rights.</param>
        /// <param name="includeHidden">Indicates if hidden access rights should be included in the list of access rights.</param>
        /// <returns>Returns the request result indicating the operation status and, if any, the data retrieved from the server.</returns>
        Task<ApiRequestResult<PageDto<AccessRightDto>>> GetAccessRightsAsync(
            int organisationId,
            int pageIndex = 1,
            int pageSize = 100,
            IEnumerable<OrderByParameter> orderBy = null,
            bool includeHidden = true,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get a paged list of access rights, querying the server with the given parameters.
        /// </summary>
        /// <param name="pageIndex">Index of the page to retrieve</param>
        /// <param name="pageSize">Amount of entries per page</param>
        /// <param name="orderBy">Optional orderby statements for sorting the list of access rights.</param>
        /// <param name="includeHidden">Indicates if hidden access rights should be included in the list of access rights.</param>
        /// <returns>Returns the request result indicating the operation status and, if any, the data retrieved from the server.</returns>
        Task<ApiRequestResult<PageDto<AccessRightDto>>> GetAccessRightsAsync(
            int organisationId,
            int pageIndex = 1,
            int pageSize = 100,
            IEnumerable<OrderByParameter> orderBy = null,
            bool includeHidden = true,
            string searchTerms = null,
            AccessRightRequestFilter filter = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Add a new access rights.
        /// </summary>
        Task<ApiRequestResult<AccessRightDto>> AddAccessRightAsync(
            int organisationId,
            AddAccessRightDto dto,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Add new access rights.
        /// </summary>
        Task<ApiRequestResult> AddAccessRightsAsync(
            int organisationId,
            AddAccessRightsDto dto,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Update an existing access right.
        /// </summary>
        Task<ApiRequestResult<AccessRightDto>> UpdateAccessRightAsync(
            int organisationId,
            int id,
            UpdateAccessRightDto dto,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Delete an access right.
        /// </summary>
        Task<ApiRequestResult> DeleteAccessRightAsync(
            int organisationId,
            int id,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Enable access rights.
        /// </summary>
        Task<ApiRequestResult> EnableAccessRightAsync(
            int organisationId,
            int id,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Disable access rights.
        /// </summary>
        Task<ApiRequestResult> DisableAccessRightAsync(
            int organisationId,
            int id,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
