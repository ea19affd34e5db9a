/*
 * Client for the organisation endpoints. Reads go through the inherited GetResourceAsync, while
 * add, update and delete call the communication service directly and map the HTTP response into an
 * ApiRequestResult. Every write follows the same sequence: send the request, check
 * IsSuccessStatusCode, and deserialize the body on success. On failure it derives a RequestError
 * from the status code and reads ValidationProblemDetails from the body. Exceptions thrown inside
 * that sequence are returned as error results rather than rethrown, while a null DTO is rejected
 * with ArgumentNullException before any request is made.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Organisations;
using DraneTra.ClientLibrary.Extensions;
using DraneTra.ClientLibrary.Resources;

namespace DraneTra.ClientLibrary.API.v0
{
    /// <summary>
    /// Organisations API without version
    /// </summary>
    public class OrganisationApi : ApiBase, IOrganisationApi
    {
        /// <summary>
        /// Hands the communication service and a fixed API version of 0.1 to ApiBase. The
        /// communicationService field used by the write methods below is inherited from it, not
        /// declared here.
        /// </summary>
        public OrganisationApi(ICommunicationService communicationService)
            : base(communicationService, new ApiVersion(0, 1))
        {
        }

        /// <summary>
        /// Get organisation information asynchronously
        /// </summary>
        /// <param name="id">Organisation identifier</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<OrganisationDto>> GetOrganisationAsync(int id, CancellationToken cancellationToken = default)
        {
            // A single organisation is addressed by its path alone, so no query parameters are
            // passed.
            return await GetResourceAsync<OrganisationDto>(FormatResourceUrl("organisations/{0}", id), null, cancellationToken);
        }

        /// <summary>
        /// Get paginated list of organisations with order asynchronously
        /// </summary>
        /// <param name="pageIndex">Index of page</param>
        /// <param name="pageSize">Size of page</param>
        /// <param name="orderBy">Ordering options</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<PageDto<OrganisationDto>>> GetOrganisationsAsync(int pageIndex = 1, int pageSize = 100,
            IEnumerable<OrderByParameter> orderBy = null, CancellationToken cancellationToken = default)
        {
            // Delegates to the full overload with null search terms and a null filter, so both
            // overloads build the same kind of request.
            return await this.GetOrganisationsAsync(pageIndex, pageSize, orderBy, null, null, cancellationToken);
        }

        /// <summary>
        /// Get paginated list of organisations with filter and ordering options asynchronously
        /// </summary>
        /// <param name="pageIndex">Index of page</param>
        /// <param name="pageSize">Size of page</param>
        /// <param name="orderBy">Ordering options</param>
        /// <param name="searchTerms">Search terms for searching trough all supported properties</param>
        /// <param name="filter">Filter options</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<PageDto<OrganisationDto>>> GetOrganisationsAsync(int pageIndex = 1, int pageSize = 100,
            IEnumerable<OrderByParameter> orderBy = null, string searchTerms = null, OrganisationRequestFilter filter = null,
            CancellationToken cancellationToken = default)
        {
            // The query always carries paging, ordering and search. With no arguments it sends
            // pageIndex 1 and pageSize 100, and a null searchTerms is sent as an empty search
            // value instead of being left out.
            var queryParameters = new List<QueryParameter>
            {
                new QueryParameter("pageIndex", pageIndex),
                new QueryParameter("pageSize", pageSize),
                new QueryParameter("orderBy", orderBy.ToQueryParameterValueString()),
                new QueryParameter("search", searchTerms ?? "")
            };

            return await GetResourceAsync<PageDto<OrganisationDto>>(FormatResourceUrl("organisations"), queryParameters, cancellationToken);
        }

        /// <summary>
        /// Add a new organisation asynchronously
        /// </summary>
        /// <param name="dto">Organisation to add</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<OrganisationDto>> AddOrganisationAsync(AddOrganisationDto dto, CancellationToken cancellationToken = default)
        {
            // Thrown before the try block, so the catch below cannot turn it into an error result.
            // Because the method is async, the exception surfaces when the returned task is
            // awaited.
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            // Sending and reading the response share one try block. Any exception thrown while
            // sending or deserializing, including one caused by cancellation, comes back as
            // ApiRequestResult.Error(ex) instead of propagating to the caller.
            try
            {
                var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisations"), dto, cancellationToken)
                                                         .ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    // The deserialized body is passed to Ok without a null check.
                    return ApiRequestResult<OrganisationDto>.Ok(await response.DeserializeJsonContent<OrganisationDto>());
                }

                // On failure the status code is first mapped to a RequestError category. The body
                // is then read as ValidationProblemDetails, so the caller gets both the category
                // and any problem details the server returned.
                var errorType = response.StatusCodeToRequestError();
                // If reading this error body throws, the catch replaces the result with an
                // exception-based error.
                var errorDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult<OrganisationDto>.Error(errorType, errorDetails);
            }
            catch (Exception ex)
            {
                return ApiRequestResult<OrganisationDto>.Error(ex);
            }
        }

        /// <summary>
        /// Update organisation information asynchronously
        /// </summary>
        /// <param name="id">Organisation identifier</param>
        /// <param name="dto">Updated organisation</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<OrganisationDto>> UpdateOrganisationAsync(int id, UpdateOrganisationDto dto, CancellationToken cancellationToken = default)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            try
            {
                // The update is sent as a POST of the JSON DTO to the organisation's own URL,
                // organisations/{id}.
                var response = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisations/{0}", id), dto, cancellationToken)
                                                         .ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    var organisation = await response.DeserializeJsonContent<OrganisationDto>();

                    // A successful status whose body deserializes to null is reported as
                    // ParseResponseError with no details, rather than as Ok.
                    if (organisation != null)
                    {
                        return ApiRequestResult<OrganisationDto>.Ok(organisation);
                    }
                    else
                    {
                        return ApiRequestResult<OrganisationDto>.Error(RequestError.ParseResponseError, null);
                    }
                }

                var errorType = response.StatusCodeToRequestError();
                var errorDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult<OrganisationDto>.Error(errorType, errorDetails);
            }
            catch (Exception ex)
            {
                return ApiRequestResult<OrganisationDto>.Error(ex);
            }
        }

        /// <summary>
        /// Delete organisation asynchronously
        /// </summary>
        /// <param name="id">Organisation identifier</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult"/></returns>
        public async Task<ApiRequestResult> DeleteOrganisationAsync(int id, CancellationToken cancellationToken = default)
        {
            try
            {
                // Delete sends no body. Any success status counts as completion, and the response
                // content is not read.
                var response = await communicationService.DeleteAsync(FormatResourceUrl("organisations/{0}", id), cancellationToken)
                                                         .ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    return ApiRequestResult.Ok();
                }

                // A failed delete still reads the response body as ValidationProblemDetails. If
                // that deserialization throws, the catch handles it.
                var errorType = response.StatusCodeToRequestError();
                var errorDetails = await response.DeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
                return ApiRequestResult.Error(errorType, errorDetails);
            }
            catch (Exception ex)
            {
                // Uses the non-generic result, because a successful delete carries no data.
                return ApiRequestResult.Error(ex);
            }
        }
    }
}
