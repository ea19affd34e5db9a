/*
 * Exposes one organisation's keycard endpoints as async calls that report outcomes through
 * ApiRequestResult rather than exceptions. Single and paged reads delegate to the base class's
 * GetResourceAsync, and list queries are built from paging, ordering, a hidden-items flag, search
 * text and optional filter fields. Add, update and delete post or delete through the inherited
 * communicationService. They then either deserialize a KeycardDto or map the status code and
 * problem-details body into an error result.
 */
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Keycards;
using DraneTra.ClientLibrary.Extensions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DraneTra.ClientLibrary.API.v0
{
	public class KeycardsApi : ApiBase, IKeycardsApi
	{
		/// <summary>
		/// Same API version 0.1 and communication service hand-off as the other v0 API classes.
		/// </summary>
		public KeycardsApi(ICommunicationService communicationService) : base(communicationService, new ApiVersion(0, 1))
		{
		}

		public async Task<ApiRequestResult<KeycardDto>> GetKeycardAsync(int organisationId, int id, CancellationToken cancellationToken = default)
		{
			return await GetResourceAsync<KeycardDto>(FormatResourceUrl("organisation/{0}/keycards/{1}", organisationId, id), null, cancellationToken);
		}

		/// <summary>
		/// Forwards null search terms and a null filter, so the request carries only paging,
		/// ordering, includeHidden and an empty search.
		/// </summary>
		public async Task<ApiRequestResult<PageDto<KeycardDto>>> GetKeycardsAsync(int organisationId, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, bool includeHidden = true, CancellationToken cancellationToken = default)
		{
			return await GetKeycardsAsync(organisationId, pageIndex, pageSize, orderBy, includeHidden, null, null, cancellationToken);
		}

		/// <summary>
		/// includeHidden is always sent, defaulting to true, so omitting it still asks for hidden
		/// keycards. Search is never omitted: null becomes an empty string. String filter fields
		/// are added only when non-empty and date fields only when non-null. For example, UpdatedBy
		/// "x" with UpdatedBefore set adds updatedBy and updatedBefore after the five fixed
		/// parameters.
		/// </summary>
		public async Task<ApiRequestResult<PageDto<KeycardDto>>> GetKeycardsAsync(int organisationId, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, bool includeHidden = true, string searchTerms = default, KeycardRequestFilter filter = null, CancellationToken cancellationToken = default)
		{
			var queryParameters = new List<QueryParameter>()
			{
				new QueryParameter("pageIndex", pageIndex),
				new QueryParameter("pageSize", pageSize),
				new QueryParameter("orderBy", orderBy.ToQueryParameterValueString()),
				new QueryParameter("includeHidden", includeHidden),
				new QueryParameter("search", searchTerms ?? "")
			};

			// add named query parameters
			if (!string.IsNullOrEmpty(filter?.Name))
				queryParameters.Add(new QueryParameter("name", filter.Name));

			if (!string.IsNullOrEmpty(filter?.UserFullName))
				queryParameters.Add(new QueryParameter("userFullName", filter.UserFullName));

			if (!string.IsNullOrEmpty(filter?.CreatedBy))
				queryParameters.Add(new QueryParameter("createdBy", filter.CreatedBy));

			if (filter?.CreatedAfter != null)
				queryParameters.Add(new QueryParameter("createdAfter", filter.CreatedAfter));

			if (filter?.CreatedBefore != null)
				queryParameters.Add(new QueryParameter("createdBefore", filter.CreatedBefore));

			if (!string.IsNullOrEmpty(filter?.UpdatedBy))
				queryParameters.Add(new QueryParameter("updatedBy", filter.UpdatedBy));

			if (filter?.UpdatedAfter != null)
				queryParameters.Add(new QueryParameter("updatedAfter", filter.UpdatedAfter));

			if (filter?.UpdatedBefore != null)
				queryParameters.Add(new QueryParameter("updatedBefore", filter.UpdatedBefore));

			return await GetResourceAsync<PageDto<KeycardDto>>(FormatResourceUrl("organisation/{0}/keycards", organisationId), queryParameters, cancellationToken);
		}

		/// <summary>
		/// The null check sits outside the try block, so ArgumentNullException reaches the caller.
		/// Exceptions raised during the request or while reading the response are converted into an
		/// Error result instead.
		/// </summary>
		public async Task<ApiRequestResult<KeycardDto>> AddKeycardAsync(int organisationId, AddKeycardDto dto, CancellationToken cancellationToken = default)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));

			try
			{
				var result = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/keycards", organisationId), dto, cancellationToken).ConfigureAwait(false);

				if (result.IsSuccessStatusCode)
					return ApiRequestResult<KeycardDto>.Ok(await result.DeserializeJsonContent<KeycardDto>());
				
				// For a non-success status, the mapped RequestError and the deserialized
				// validation details together describe why the server refused the keycard.
				var requestError = result.StatusCodeToRequestError();
				var errorDetails = await result.DeserializeJsonContent<Resources.ValidationProblemDetails>().ConfigureAwait(false);

				return ApiRequestResult<KeycardDto>.Error(requestError, errorDetails);
			}
			catch (Exception ex)
			{
				return ApiRequestResult<KeycardDto>.Error(ex);
			}
		}

		/// <summary>
		/// Posts the update to the keycard's own URL rather than the collection URL used by
		/// AddKeycardAsync.
		/// </summary>
		public async Task<ApiRequestResult<KeycardDto>> UpdateKeycardAsync(int organisationId, int id, UpdateKeycardDto dto, CancellationToken cancellationToken = default)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));

			try
			{
				var result = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/keycards/{1}", organisationId, id), dto, cancellationToken).ConfigureAwait(false);

				if (result.IsSuccessStatusCode)
				{
					var updateResult = await result.DeserializeJsonContent<KeycardDto>();

					// An empty or null success body counts as a ParseResponseError, so callers
					// never receive Ok with a null keycard from this method.
					return updateResult != null ? ApiRequestResult<KeycardDto>.Ok(updateResult) : ApiRequestResult<KeycardDto>.Error(RequestError.ParseResponseError, null);
				}

				var requestError = result.StatusCodeToRequestError();
				var errorDetails = await result.DeserializeJsonContent<Resources.ValidationProblemDetails>().ConfigureAwait(false);

				return ApiRequestResult<KeycardDto>.Error(requestError, errorDetails);
			}
			catch (Exception ex)
			{
				return ApiRequestResult<KeycardDto>.Error(ex);
			}
		}

		/// <summary>
		/// Returns a result without a payload. Only the status decides success, and failures carry
		/// the mapped error and any problem details from the body.
		/// </summary>
		public async Task<ApiRequestResult> DeleteKeycardAsync(int organisationId, int id, CancellationToken cancellationToken = default)
		{
			try
			{
				var result = await communicationService.DeleteAsync(FormatResourceUrl("organisation/{0}/keycards/{1}", organisationId, id), cancellationToken).ConfigureAwait(false);

				if (result.IsSuccessStatusCode)
					return ApiRequestResult.Ok();

				var requestError = result.StatusCodeToRequestError();
				var errorDetails = await result.DeserializeJsonContent<Resources.ValidationProblemDetails>().ConfigureAwait(false);

				return ApiRequestResult.Error(requestError, errorDetails);
			}
			catch (Exception ex)
			{
				return ApiRequestResult.Error(ex);
			}
		}
	}
}
