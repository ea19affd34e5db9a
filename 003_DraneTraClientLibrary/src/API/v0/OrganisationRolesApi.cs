using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.OrganisationRoles;
using DraneTra.ClientLibrary.Extensions;
using DraneTra.ClientLibrary.Resources;

namespace DraneTra.ClientLibrary.API.v0
{
    /// <summary>
    /// Organisation roles API without version
    /// </summary>
    public class OrganisationRolesApi : ApiBase, IOrganisationRolesApi
    {
        /// <summary>
        /// Role requests are pinned to API version 0.1, the same as the organisation and log
        /// clients.
        /// </summary>
        public OrganisationRolesApi(ICommunicationService communicationService)
            : base(communicationService, new ApiVersion(0, 1))
        {
        }

        /// <summary>
        /// Get organisation role from organisation with option to include privileges asynchronously
        /// </summary>
        /// <param name="organisationId">Organisation identifier</param>
        /// <param name="id">Organisation role identifier</param>
        /// <param name="includePrivileges">True if privileges should be included otherwise false</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<OrganisationRoleDto>> GetOrganisationRoleAsync(int organisationId, int id, bool includePrivileges,
            CancellationToken cancellationToken = default)
        {
            // includePrivileges is always sent, so "false" is passed explicitly rather than being
            // left to a server default.
            var queryParameters = new List<QueryParameter>
            {
                new QueryParameter("includePrivileges", includePrivileges),
            };

            // Roles are addressed under the singular "organisation/{0}/organisationRoles/{1}"
            // path. The role id only has meaning inside the given organisation.
            return await GetResourceAsync<OrganisationRoleDto>(FormatResourceUrl("organisation/{0}/organisationRoles/{1}", organisationId, id), queryParameters, cancellationToken);
        }

        /// <summary>
        /// Get paginated list of organisation roles from organisation with order asynchronously
        /// </summary>
        /// <param name="organisationId">Organisation identifier</param>
        /// <param name="includePrivileges">True if privileges should be included otherwise false</param>
        /// <param name="pageIndex">Index of page</param>
        /// <param name="pageSize">Size of page</param>
        /// <param name="orderBy">Ordering options</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<PageDto<OrganisationRoleDto>>> GetOrganisationRolesAsync(int organisationId, bool includePrivileges, int pageIndex = 1,
            int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, CancellationToken cancellationToken = default)
        {
            // Delegates with null search terms and a null filter, so only the always-present
            // parameters are sent.
            return await this.GetOrganisationRolesAsync(organisationId, includePrivileges, pageIndex, pageSize, orderBy, null, null, cancellationToken);
        }

        /// <summary>
        /// Get paginated list of organisation roles from organisation with filter and ordering asynchronously
        /// </summary>
        /// <param name="organisationId">Organisation identifier</param>
        /// <param name="includePrivileges">True if privileges should be included otherwise false</param>
        /// <param name="pageIndex">Index of page</param>
        /// <param name="pageSize">Size of page</param>
        /// <param name="orderBy">Ordering options</param>
        /// <param name="searchTerms">Search terms for searching trough all supported properties</param>
        /// <param name="filter">Filter options</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<PageDto<OrganisationRoleDto>>> GetOrganisationRolesAsync(int organisationId, bool includePrivileges,
            int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, string searchTerms = null,
            OrganisationRoleRequestFilter filter = null, CancellationToken cancellationToken = default)
        {
            // These five parameters are always present. The filter values below are appended after
            // them only when they are set.
            var queryParameters = new List<QueryParameter>
            {
                new QueryParameter("includePrivileges", includePrivileges),
                new QueryParameter("pageIndex", pageIndex),
                new QueryParameter("pageSize", pageSize),
                new QueryParameter("orderBy", orderBy.ToQueryParameterValueString()),
                new QueryParameter("search", searchTerms ?? "")
            };

            // The null-conditional access lets a null filter add nothing. String filters that are
            // null or empty are left out of the query entirely, so an empty string cannot be used
            // to match an empty name.
            if (!string.IsNullOrEmpty(filter?.Name))
            {
                queryParameters.Add(new QueryParameter("name", filter.Name));
            }

            if (!string.IsNullOrEmpty(filter?.Description))
            {
                queryParameters.Add(new QueryParameter("description", filter.Description));
            }

            if (!string.IsNullOrEmpty(filter?.CreatedBy))
            {
                queryParameters.Add(new QueryParameter("createdBy", filter.CreatedBy));
            }

            // Date bounds are sent only when they have a value. CreatedAfter and CreatedBefore are
            // independent, so either one alone gives an open-ended range.
            if (filter?.CreatedAfter != null)
            {
                queryParameters.Add(new QueryParameter("createdAfter", filter.CreatedAfter));
            }

            if (filter?.CreatedBefore != null)
            {
                queryParameters.Add(new QueryParameter("createdBefore", filter.CreatedBefore));
            }

            // UpdatedBy follows the same rule as CreatedBy: it is sent only when it is neither
            // null nor empty.
            if (!string.IsNullOrEmpty(filter?.UpdatedBy))
            {
                queryParameters.Add(new QueryParameter("updatedBy", filter.UpdatedBy));
            }

            // The updated-date bounds follow the same rule as the created-date bounds: each is
            // sent only when it is set.
            if (filter?.UpdatedAfter != null)
            {
                queryParameters.Add(new QueryParameter("updatedAfter", filter.UpdatedAfter));
            }

            if (filter?.UpdatedBefore != null)
            {
                queryParameters.Add(new QueryParameter("updatedBefore", filter.UpdatedBefore));
            }

            // For example, organisation 3 with only Name "Admin" set requests
            // "organisation/3/organisationRoles" with includePrivileges, pageIndex, pageSize,
            // orderBy, search and name=Admin.
            return await GetResourceAsync<PageDto<OrganisationRoleDto>>(FormatResourceUrl("organisation/{0}/organisationRoles", organisationId), queryParameters, cancellationToken);
        }

        /// <summary>
        /// Get all available definition of all privileges that can be use for roles asynchronously
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<List<PrivilegeInfoDto>>> GetPrivilegesAsync(CancellationToken cancellationToken = default)
        {
            // The privilege list is not scoped to an organisation, and this call uses the overload
            // that takes no query parameters. The response is a plain list rather than a page.
            return await GetResourceAsync<List<PrivilegeInfoDto>>(FormatResourceUrl("organisationRoles/privileges"), cancellationToken);
        }

        /// <summary>
        /// Add a new organisation role to organisation asynchronously
        /// </summary>
        /// <param name="organisationId">Organisation identifier</param>
        /// <param name="dto">Organisation role to add</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<OrganisationRoleDto>> AddOrganisationRoleAsync(int organisationId, AddOrganisationRoleDto dto,
            CancellationToken cancellationToken = default)
        {
            // A null dto throws before the try block, so it never becomes an error result.
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            try
            {
                // The new role is posted to the organisation's role collection, so organisationId
                // alone decides which organisation owns the role.
                var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/organisationRoles", organisationId), dto, cancellationToken)
                                                         .ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    // As with adding an organisation, a success status is wrapped as Ok without
                    // checking whether the deserialized role is null.
                    return ApiRequestResult<OrganisationRoleDto>.Ok(await response.DeserializeJsonContent<OrganisationRoleDto>());
                }

                var errorType = response.StatusCodeToRequestError();
                var errorDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult<OrganisationRoleDto>.Error(errorType, errorDetails);
            }
            catch (Exception ex)
            {
                return ApiRequestResult<OrganisationRoleDto>.Error(ex);
            }
        }

        /// <summary>
        /// Update organisation role information asynchronously
        /// </summary>
        /// <param name="organisationId">Organisation identifier</param>
        /// <param name="id">Organisation role identifier</param>
        /// <param name="dto">Updated organisation role</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<OrganisationRoleDto>> UpdateOrganisationRoleAsync(int organisationId, int id, UpdateOrganisationRoleDto dto,
            CancellationToken cancellationToken = default)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            try
            {
                // The update is posted to the role's own path, so both the organisation id and the
                // role id must match an existing role.
                var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/organisationRoles/{1}", organisationId, id), dto, cancellationToken)
                                                         .ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    var role = await response.DeserializeJsonContent<OrganisationRoleDto>();

                    // A null role after a success status becomes ParseResponseError, so an Ok
                    // result from an update always carries a role.
                    if (role != null)
                    {
                        return ApiRequestResult<OrganisationRoleDto>.Ok(role);
                    }
                    else
                    {
                        return ApiRequestResult<OrganisationRoleDto>.Error(RequestError.ParseResponseError, null);
                    }
                }

                var errorType = response.StatusCodeToRequestError();
                var errorDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult<OrganisationRoleDto>.Error(errorType, errorDetails);
            }
            catch (Exception ex)
            {
                return ApiRequestResult<OrganisationRoleDto>.Error(ex);
            }
        }

        /// <summary>
        /// Delete organisation role form organisation asynchronously
        /// </summary>
        /// <param name="organisationId">Organisation identifier</param>
        /// <param name="id">Organisation role identifier</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult"/></returns>
        public async Task<ApiRequestResult> DeleteOrganisationRoleAsync(int organisationId, int id,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // Delete needs both ids, matching the nested path that the role getters use.
                var response = await communicationService.DeleteAsync(FormatResourceUrl("organisation/{0}/organisationRoles/{1}", organisationId, id), cancellationToken)
                                                         .ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    return ApiRequestResult.Ok();
                }

                var errorType = response.StatusCodeToRequestError();
                var errorDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult.Error(errorType, errorDetails);
            }
            catch (Exception ex)
            {
                return ApiRequestResult.Error(ex);
            }
        }
    }
}
