/*
 * Wraps one organisation's version 0.1 access-right endpoints as typed async calls that return
 * ApiRequestResult values instead of raising HTTP errors. Each URL comes from FormatResourceUrl,
 * filling a template with the organisation id and, where needed, the access-right id. Reads go
 * through the inherited GetResourceAsync, and writes go through communicationService. The list
 * call turns an optional AccessRightRequestFilter into extra query parameters. Write calls that
 * take a body reject null first. Each write then sends its request and maps a success status to
 * Ok, or a failing one to a RequestError plus any validation details read from the body; any
 * exception becomes an error result.
 */
namespace DraneTra.ClientLibrary.API.v0;

using Extensions;
using Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Every instance is bound to API version 0.1 through the base constructor, and the communication
/// service passed in is used as communicationService by each write method.
/// </summary>
public class AccessRightsApi : ApiBase, IAccessRightsApi
{
    public AccessRightsApi(ICommunicationService communicationService)
        : base(communicationService, new ApiVersion(0, 1))
    { }

    /// <summary>
    /// Fetches a single access right by organisation and id; error handling for the read is left to
    /// GetResourceAsync.
    /// </summary>
    public async Task<ApiRequestResult<DTO.AccessRights.AccessRightDto>> GetAccessRightAsync(int organisationId, int id, CancellationToken cancellationToken = default)
        => await GetResourceAsync<DTO.AccessRights.AccessRightDto>(FormatResourceUrl("organisation/{0}/accessrights/{1}", organisationId, id), cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// Short overload that forwards to the full one with no search terms and no filter, so the
    /// request carries only paging, ordering, includeHidden and an empty search.
    /// </summary>
    public async Task<ApiRequestResult<DTO.PageDto<DTO.AccessRights.AccessRightDto>>> GetAccessRightsAsync(int organisationId, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = default, bool includeHidden = true, CancellationToken cancellationToken = default)
        => await GetAccessRightsAsync(organisationId, pageIndex, pageSize, orderBy, includeHidden, default, default, cancellationToken).ConfigureAwait(false);

    public async Task<ApiRequestResult<DTO.PageDto<DTO.AccessRights.AccessRightDto>>> GetAccessRightsAsync(int organisationId, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = default, bool includeHidden = true, string searchTerms = default, AccessRightRequestFilter filter = default, CancellationToken cancellationToken = default)
    {
        // These five parameters go out on every call. A null searchTerms becomes an empty string,
        // so search is always present; for example, page 2 of size 50 with no terms gives
        // pageIndex 2, pageSize 50, orderBy, includeHidden true and an empty search.
        List<QueryParameter> queryParameters = new()
        {
            new QueryParameter("pageIndex", pageIndex),
            new QueryParameter("pageSize", pageSize),
            new QueryParameter("orderBy", orderBy.ToQueryParameterValueString()),
            new QueryParameter("includeHidden", includeHidden),
            new QueryParameter("search", searchTerms ?? ""),
        };

        // Every filter check uses ?. so a null filter skips all of them. Nullable values are added
        // only when they have a value, so false or zero is still sent, while an unset value adds
        // no parameter.
        if (filter?.IsExpired is not null)
        {
            queryParameters.Add(new QueryParameter(nameof(filter.IsExpired), filter.IsExpired.Value));
        }

        if (filter?.IsHidden is not null)
        {
            queryParameters.Add(new QueryParameter("isHidden", filter.IsHidden.Value));
        }

        if (filter?.IsDisabled is not null)
        {
            queryParameters.Add(new QueryParameter("isDisabled", filter.IsDisabled.Value));
        }

        if (filter?.UseCountLesserThanOrEqual is not null)
        {
            queryParameters.Add(new QueryParameter("useCountLesserThanOrEqual", filter.UseCountLesserThanOrEqual.Value));
        }

        if (filter?.UseCountGreaterThanOrEqual is not null)
        {
            queryParameters.Add(new QueryParameter("useCountGreaterThanOrEqual", filter.UseCountGreaterThanOrEqual.Value));
        }

        // Text filters are skipped when null or empty, so an empty string can never be sent as a
        // filter value.
        if (!string.IsNullOrEmpty(filter?.Name))
        {
            queryParameters.Add(new QueryParameter("name", filter.Name));
        }

        if (!string.IsNullOrEmpty(filter?.LockBarrelDescription))
        {
            queryParameters.Add(new QueryParameter("lockBarrelDescription", filter.LockBarrelDescription));
        }

        if (!string.IsNullOrEmpty(filter?.LockName))
        {
            queryParameters.Add(new QueryParameter("lockName", filter.LockName));
        }

        if (!string.IsNullOrEmpty(filter?.UserFullName))
        {
            queryParameters.Add(new QueryParameter("userFullName", filter.UserFullName));
        }

        // Each index becomes its own lockBarrelIndex entry under the same name, so indices 3 and 7
        // add two parameters; an empty collection adds none.
        if (filter?.LockBarrelIndices is not null && filter.LockBarrelIndices.Any())
        {
            foreach (var index in filter.LockBarrelIndices)
            {
                queryParameters.Add(new QueryParameter("lockBarrelIndex", index));
            }
        }

        if (!string.IsNullOrEmpty(filter?.CreatedBy))
        {
            queryParameters.Add(new QueryParameter("createdBy", filter.CreatedBy));
        }

        if (filter?.CreatedAfter is not null)
        {
            queryParameters.Add(new QueryParameter("createdAfter", filter.CreatedAfter));
        }

        if (filter?.CreatedBefore is not null)
        {
            queryParameters.Add(new QueryParameter("createdBefore", filter.CreatedBefore));
        }

        if (!string.IsNullOrEmpty(filter?.UpdatedBy))
        {
            queryParameters.Add(new QueryParameter("updatedBy", filter.UpdatedBy));
        }

        if (filter?.UpdatedAfter is not null)
        {
            queryParameters.Add(new QueryParameter("updatedAfter", filter.UpdatedAfter));
        }

        if (filter?.UpdatedBefore is not null)
        {
            queryParameters.Add(new QueryParameter("updatedBefore", filter.UpdatedBefore));
        }

        // The parameters are sent in the order they were added above, against the collection URL
        // for the organisation.
        return await GetResourceAsync<DTO.PageDto<DTO.AccessRights.AccessRightDto>>(FormatResourceUrl("organisation/{0}/accessrights", organisationId), queryParameters, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ApiRequestResult<DTO.AccessRights.AccessRightDto>> AddAccessRightAsync(int organisationId, DTO.AccessRights.AddAccessRightDto dto, CancellationToken cancellationToken = default)
    {
        // A null body throws here, before the try block, so the caller gets the exception itself
        // rather than an error result.
        if (dto is null)
        {
            throw new ArgumentNullException(nameof(dto));
        }
        // Any exception from sending or reading the response, including one from a cancelled
        // token, is caught below and returned inside an error result.
        try
        {
            var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/accessrights", organisationId), dto, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                // On a success status, the body is read as the created access right and wrapped in
                // Ok.
                return ApiRequestResult<DTO.AccessRights.AccessRightDto>.Ok(await response.DeserializeJsonContent<DTO.AccessRights.AccessRightDto>());
            }
            else
            {
                // On a failing status, the status code selects the RequestError. The body is then
                // tried as ValidationProblemDetails, which is null when it cannot be read that
                // way.
                RequestError error = response.StatusCodeToRequestError();
                ValidationProblemDetails? validationProblemDetails = await response.TryDeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult<DTO.AccessRights.AccessRightDto>.Error(error, validationProblemDetails);
            }
        }
        catch (Exception exception)
        {
            return ApiRequestResult<DTO.AccessRights.AccessRightDto>.Error(exception);
        }
    }

    /// <summary>
    /// Posts several access rights in one request to add-multiple; a success carries no payload,
    /// only Ok.
    /// </summary>
    public async Task<ApiRequestResult> AddAccessRightsAsync(int organisationId, DTO.AccessRights.AddAccessRightsDto dto, CancellationToken cancellationToken = default)
    {
        if (dto is null)
        {
            throw new ArgumentNullException(nameof(dto));
        }
        try
        {
            var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/accessrights/add-multiple", organisationId), dto, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return ApiRequestResult.Ok();
            }
            else
            {
                RequestError error = response.StatusCodeToRequestError();
                ValidationProblemDetails? validationProblemDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult.Error(error, validationProblemDetails);
            }
        }
        catch (Exception exception)
        {
            return ApiRequestResult.Error(exception);
        }
    }

    /// <summary>
    /// Updates by posting the body to the item URL, then returns the access right read from the
    /// response body.
    /// </summary>
    public async Task<ApiRequestResult<DTO.AccessRights.AccessRightDto>> UpdateAccessRightAsync(int organisationId, int id, DTO.AccessRights.UpdateAccessRightDto dto, CancellationToken cancellationToken = default)
    {
        if (dto is null)
        {
            throw new ArgumentNullException(nameof(dto));
        }
        try
        {
            var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/accessrights/{1}", organisationId, id), dto, cancellationToken).ConfigureAwait(false);
            if(response.IsSuccessStatusCode)
            {
                return ApiRequestResult<DTO.AccessRights.AccessRightDto>.Ok(await response.DeserializeJsonContent<DTO.AccessRights.AccessRightDto>());
            }
            else
            {
                RequestError error = response.StatusCodeToRequestError();
                ValidationProblemDetails? validationProblemDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult<DTO.AccessRights.AccessRightDto>.Error(error, validationProblemDetails);
            }
        }
        catch (Exception exception)
        {
            return ApiRequestResult<DTO.AccessRights.AccessRightDto>.Error(exception);
        }
    }

    /// <summary>
    /// Takes no body, so there is no null guard. On success only the status code matters, and
    /// nothing is read from the response.
    /// </summary>
    public async Task<ApiRequestResult> DeleteAccessRightAsync(int organisationId, int id, CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await communicationService.DeleteAsync(FormatResourceUrl("organisation/{0}/accessrights/{1}", organisationId, id), cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return ApiRequestResult.Ok();
            }
            else
            {
                RequestError error = response.StatusCodeToRequestError();
                ValidationProblemDetails? validationProblemDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult.Error(error, validationProblemDetails);
            }
        }
        catch (Exception exception)
        {
            return ApiRequestResult.Error(exception);
        }
    }

    /// <summary>
    /// Posts with no body to the enable sub-path of the item URL and returns Ok on any success
    /// status.
    /// </summary>
    public async Task<ApiRequestResult> EnableAccessRightAsync(int organisationId, int id, CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await communicationService.PostAsync(FormatResourceUrl("organisation/{0}/accessrights/{1}/enable", organisationId, id), cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return ApiRequestResult.Ok();
            }
            else
            {
                RequestError error = response.StatusCodeToRequestError();
                ValidationProblemDetails? validationProblemDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult.Error(error, validationProblemDetails);
            }
        }
        catch (Exception exception)
        {
            return ApiRequestResult.Error(exception);
        }
    }


    /// <summary>
    /// Mirrors the enable call against the disable sub-path, with the same error mapping.
    /// </summary>
    public async Task<ApiRequestResult> DisableAccessRightAsync(int organisationId, int id, CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await communicationService.PostAsync(FormatResourceUrl("organisation/{0}/accessrights/{1}/disable", organisationId, id), cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return ApiRequestResult.Ok();
            }
            else
            {
                RequestError error = response.StatusCodeToRequestError();
                ValidationProblemDetails? validationProblemDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult.Error(error, validationProblemDetails);
            }
        }
        catch (Exception exception)
        {
            return ApiRequestResult.Error(exception);
        }
    }
}
