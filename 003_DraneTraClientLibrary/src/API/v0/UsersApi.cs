/*
 * Client for user management within an organisation, sent through the communication service held
 * by ApiBase. Reads go through the inherited GetResourceAsync with query parameters. Writes call
 * the communication service directly: POST with a JSON body or with only a URL, and DELETE for
 * removal. Every write maps its outcome to an ApiRequestResult the same way. A success status
 * gives Ok. Any other status gives an Error built from the status code and the body read as
 * ValidationProblemDetails. Any exception becomes an Error carrying that exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Users;
using DraneTra.ClientLibrary.Extensions;
using DraneTra.ClientLibrary.Resources;

namespace DraneTra.ClientLibrary.API.v0
{
  public class UsersApi : ApiBase, IUsersApi
  {
    /// <summary>
    /// Fixes the API version at 0.1, as StatisticsApi does; every URL below is built by the
    /// inherited FormatResourceUrl.
    /// </summary>
    public UsersApi(ICommunicationService communicationService) : base(communicationService, new ApiVersion(0, 1))
    {
    }

    /// <summary>
    /// Fetches one user from organisation/{organisationId}/users/{id}, with
    /// includeOrganisationRoles sent as the only query parameter.
    /// </summary>
    public async Task<ApiRequestResult<UserDto>> GetUserAsync(int organisationId, int id, bool includeOrganisationRoles, CancellationToken cancellationToken = default)
    {
      var queryStringParameters = new List<QueryParameter> {new QueryParameter("includeOrganisationRoles", includeOrganisationRoles)};
      return await GetResourceAsync<UserDto>(FormatResourceUrl("organisation/{0}/users/{1}", organisationId, id), queryStringParameters, cancellationToken);
    }

    /// <summary>
    /// Short overload with no search and no filter. It forwards to the full overload with null for
    /// both, so search goes out as an empty string and no filter parameters are added.
    /// </summary>
    public async Task<ApiRequestResult<PageDto<UserDto>>> GetUsersAsync(int organisationId, bool includeOrganisationRoles, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, bool includeHidden = true, CancellationToken cancellationToken = default)
    {
      return await GetUsersAsync(organisationId, includeOrganisationRoles, pageIndex, pageSize, orderBy, includeHidden, null, null, cancellationToken);
    }
    
    /// <summary>
    /// Builds the query from six fixed parameters, then adds one parameter for each filter field
    /// that is set. For example, a filter with only IsActive = true and LastName = "Smith" adds
    /// isActive and lastName, giving eight parameters. A null filter adds none and leaves six.
    /// </summary>
    public async Task<ApiRequestResult<PageDto<UserDto>>> GetUsersAsync(int organisationId, bool includeOrganisationRoles, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, bool includeHidden = true, string searchTerms = null, UserRequestFilter filter = null, CancellationToken cancellationToken = default)
    {
      // pageIndex defaults to 1 and pageSize to 100. orderBy becomes one string through the
      // ToQueryParameterValueString extension, which receives null when the default is kept.
      // search is always sent, as an empty string when searchTerms is null.
      var queryStringParameters = new List<QueryParameter>
      {
        new QueryParameter("includeOrganisationRoles", includeOrganisationRoles),
        new QueryParameter("pageIndex", pageIndex),
        new QueryParameter("pageSize", pageSize),
        new QueryParameter("orderBy", orderBy.ToQueryParameterValueString()),
        new QueryParameter("includeHidden", includeHidden),
        new QueryParameter("search", searchTerms ?? "")
      };

      // Nullable fields are added only when they hold a value, and string fields only when they
      // are neither null nor empty. An empty string therefore sends nothing for that field.
      if (filter is not null)
      {
        // isHidden is a different query key from includeHidden above, so both can appear in one
        // request.
        if (filter.IsHidden.HasValue)
          queryStringParameters.Add(new QueryParameter("isHidden", filter.IsHidden.Value));
        if (filter.IsActive.HasValue)
          queryStringParameters.Add(new QueryParameter("isActive", filter.IsActive.Value));
        if (filter.IsDisabled.HasValue)
          queryStringParameters.Add(new QueryParameter("isDisabled", filter.IsDisabled.Value));
        if (!string.IsNullOrEmpty(filter?.UserName))
          queryStringParameters.Add(new QueryParameter("userName", filter.UserName));
        if (!string.IsNullOrEmpty(filter?.FirstName))
          queryStringParameters.Add(new QueryParameter("firstName", filter.FirstName));
        if (!string.IsNullOrEmpty(filter?.LastName))
          queryStringParameters.Add(new QueryParameter("lastName", filter.LastName));
        if (!string.IsNullOrEmpty(filter?.CompanyName))
          queryStringParameters.Add(new QueryParameter("companyName", filter.CompanyName));
        if (!string.IsNullOrEmpty(filter?.Email))
          queryStringParameters.Add(new QueryParameter("email", filter.Email));
        if (!string.IsNullOrEmpty(filter?.CreatedBy))
          queryStringParameters.Add(new QueryParameter("createdBy", filter.CreatedBy));
        // The created and updated bounds are passed as their nullable values, once HasValue shows
        // they are set.
        if (filter.CreatedAfter.HasValue)
          queryStringParameters.Add(new QueryParameter("createdAfter", filter.CreatedAfter));
        if (filter.CreatedBefore.HasValue)
          queryStringParameters.Add(new QueryParameter("createdBefore", filter.CreatedBefore));
        if (!string.IsNullOrEmpty(filter?.UpdatedBy))
          queryStringParameters.Add(new QueryParameter("updatedBy", filter.UpdatedBy));
        if (filter.UpdatedAfter.HasValue)
          queryStringParameters.Add(new QueryParameter("updatedAfter", filter.UpdatedAfter));
        if (filter.UpdatedBefore.HasValue)
          queryStringParameters.Add(new QueryParameter("updatedBefore", filter.UpdatedBefore));
      }

      // The result is a PageDto<UserDto> holding the paging counts and the users on that page.
      return await GetResourceAsync<PageDto<UserDto>>(FormatResourceUrl("organisation/{0}/users", organisationId), queryStringParameters, cancellationToken);
    }
    
    /// <summary>
    /// Returns the caller's own profile from users/me. It takes no organisation id and uses the
    /// GetResourceAsync overload without query parameters.
    /// </summary>
    public async Task<ApiRequestResult<MeDto>> GetMeAsync(CancellationToken cancellationToken = default) => await GetResourceAsync<MeDto>(FormatResourceUrl("users/me"), cancellationToken);

    /// <summary>
    /// Creates a user by POSTing dto as JSON to the organisation's users collection. On success it
    /// returns the created user read from the response body.
    /// </summary>
    public async Task<ApiRequestResult<UserDto>> AddUserAsync(int organisationId, CreateUserDto dto, CancellationToken cancellationToken = default)
    {
      // A null dto throws at once instead of becoming an error result, because this check sits
      // before the try.
      if (dto is null)
        throw new ArgumentNullException(nameof(dto));
      try
      {
        // ConfigureAwait(false) lets the rest of the method run without returning to the caller's
        // synchronization context.
        var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/users", organisationId), dto, cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
          return ApiRequestResult<UserDto>.Ok(await response.DeserializeJsonContent<UserDto>());
        // On failure the status code is mapped to a request error. The body is also parsed as
        // ValidationProblemDetails, so the server's field-level messages reach the caller along
        // with the status.
        var requestError = response.StatusCodeToRequestError();
        var validationFailures = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
        return ApiRequestResult<UserDto>.Error(requestError, validationFailures);
      }
      catch (Exception e)
      {
        // Anything thrown while sending, parsing or cancelling through the token is caught here.
        // OperationCanceledException is an Exception, so cancellation also comes back as an error
        // result rather than being rethrown.
        return ApiRequestResult<UserDto>.Error(e);
      }
    }

    /// <summary>
    /// Updates a user by POSTing dto as JSON to organisation/{organisationId}/users/{id}; it uses
    /// POST, not PUT. On success it returns the updated UserDto, and failures are handled as in
    /// AddUserAsync.
    /// </summary>
    public async Task<ApiRequestResult<UserDto>> UpdateUserAsync(int organisationId, int id, UpdateUserDto dto, CancellationToken cancellationToken = default)
    {
      // As in AddUserAsync, a null dto throws before any request is made.
      if (dto is null)
        throw new ArgumentNullException(nameof(dto));
      try
      {
        var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/users/{1}", organisationId, id), dto, cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
          return ApiRequestResult<UserDto>.Ok(await response.DeserializeJsonContent<UserDto>());
        var requestError = response.StatusCodeToRequestError();
        var validationFailures = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
        return ApiRequestResult<UserDto>.Error(requestError, validationFailures);
      }
      catch (Exception e)
      {
        return ApiRequestResult<UserDto>.Error(e);
      }
    }

    /// <summary>
    /// Removes a user with an HTTP DELETE. Success gives a result with no payload, and a failed
    /// status still has its body parsed as ValidationProblemDetails.
    /// </summary>
    public async Task<ApiRequestResult> DeleteUserAsync(int organisationId, int id, CancellationToken cancellationToken = default)
    {
      try
      {
        var response = await communicationService.DeleteAsync(FormatResourceUrl("organisation/{0}/users/{1}", organisationId, id), cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
          return ApiRequestResult.Ok();
        var requestError = response.StatusCodeToRequestError();
        var validationFailures = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
        return ApiRequestResult.Error(requestError, validationFailures);
      }
      catch (Exception e)
      {
        return ApiRequestResult.Error(e);
      }
    }

    /// <summary>
    /// Enable, disable, hide, unhide and resend-invitation each call PostAsync with only a URL and
    /// the token, then share the same result mapping. Only the path suffix under the user's URL
    /// differs, here enable.
    /// </summary>
    public async Task<ApiRequestResult> EnableUserAsync(int organisationId, int id, CancellationToken cancellationToken = default)
    {
      try
      {
        var response = await communicationService.PostAsync(FormatResourceUrl("organisation/{0}/users/{1}/enable", organisationId, id), cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
          return ApiRequestResult.Ok();
        var requestError = response.StatusCodeToRequestError();
        var validationFailures = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
        return ApiRequestResult.Error(requestError, validationFailures);
      }
      catch (Exception e)
      {
        return ApiRequestResult.Error(e);
      }
    }

    /// <summary>
    /// Same flow as EnableUserAsync, with the disable suffix.
    /// </summary>
    public async Task<ApiRequestResult> DisableUserAsync(int organisationId, int id, CancellationToken cancellationToken = default)
    {
      try
      {
        var response = await communicationService.PostAsync(FormatResourceUrl("organisation/{0}/users/{1}/disable", organisationId, id), cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
          return ApiRequestResult.Ok();
        var requestError = response.StatusCodeToRequestError();
        var validationFailures = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
        return ApiRequestResult.Error(requestError, validationFailures);
      }
      catch (Exception e)
      {
        return ApiRequestResult.Error(e);
      }
    }

    /// <summary>
    /// POSTs the role ids in dto as JSON to the user's setroles suffix. The null check runs before
    /// the try, so a null dto throws instead of returning an error.
    /// </summary>
    public async Task<ApiRequestResult> SetOrganisationRolesAsync(int organisationId, int id, SetOrganisationRolesDto dto, CancellationToken cancellationToken = default)
    {
      if (dto is null)
        throw new ArgumentNullException(nameof(dto));
      try
      {
        var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/users/{1}/setroles", organisationId, id), dto, cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
          return ApiRequestResult.Ok();
        var requestError = response.StatusCodeToRequestError();
        var validationFailures = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
        return ApiRequestResult.Error(requestError, validationFailures);
      }
      catch (Exception e)
      {
        return ApiRequestResult.Error(e);
      }
    }

    /// <summary>
    /// Same flow as EnableUserAsync, with the hide suffix.
    /// </summary>
    public async Task<ApiRequestResult> HideUserAsync(int organisationId, int id, CancellationToken cancellationToken = default)
    {
      try
      {
        var response = await communicationService.PostAsync(FormatResourceUrl("organisation/{0}/users/{1}/hide", organisationId, id), cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
          return ApiRequestResult.Ok();
        var requestError = response.StatusCodeToRequestError();
        var validationFailures = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
        return ApiRequestResult.Error(requestError, validationFailures);
      }
      catch (Exception e)
      {
        return ApiRequestResult.Error(e);
      }
    }

    /// <summary>
    /// Same flow as EnableUserAsync, with the unhide suffix, reversing HideUserAsync's request.
    /// </summary>
    public async Task<ApiRequestResult> UnhideUserAsync(int organisationId, int id, CancellationToken cancellationToken = default)
    {
      try
      {
        var response = await communicationService.PostAsync(FormatResourceUrl("organisation/{0}/users/{1}/unhide", organisationId, id), cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
          return ApiRequestResult.Ok();
        var requestError = response.StatusCodeToRequestError();
        var validationFailures = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
        return ApiRequestResult.Error(requestError, validationFailures);
      }
      catch (Exception e)
      {
        return ApiRequestResult.Error(e);
      }
    }

    /// <summary>
    /// Same flow as EnableUserAsync, with the resend-invitation suffix. Success returns Ok with no
    /// payload.
    /// </summary>
    public async Task<ApiRequestResult> ResendInvitationToUserAsync(int organisationId, int id, CancellationToken cancellationToken = default)
    {
      try
      {
        var response = await communicationService.PostAsync(FormatResourceUrl("organisation/{0}/users/{1}/resend-invitation", organisationId, id), cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
          return ApiRequestResult.Ok();
        var requestError = response.StatusCodeToRequestError();
        var validationFailures = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
        return ApiRequestResult.Error(requestError, validationFailures);
      }
      catch (Exception e)
      {
        return ApiRequestResult.Error(e);
      }
    }
  }
}
