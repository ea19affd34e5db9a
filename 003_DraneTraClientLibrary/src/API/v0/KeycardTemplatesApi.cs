/*
 * Wraps one organisation's keycard-template endpoints as typed async calls that return
 * ApiRequestResult values instead of throwing on server or transport failures. Reads go through
 * the base class's GetResourceAsync. Add, update and delete call the inherited
 * communicationService directly and branch on the HTTP status. A success body is deserialized into
 * KeycardTemplateDto, and any other status is mapped to a RequestError plus
 * ValidationProblemDetails read from the response body. Each URL comes from FormatResourceUrl,
 * filled with the organisation id and, for single items, the template id.
 */
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.KeycardTemplates;
using DraneTra.ClientLibrary.Extensions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DraneTra.ClientLibrary.API.v0
{
    public class KeycardTemplatesApi : ApiBase, IKeycardTemplatesApi
	{
		/// <summary>
		/// Passes API version 0.1 to the base, along with the communication service that the add,
		/// update and delete methods send through.
		/// </summary>
		public KeycardTemplatesApi(ICommunicationService communicationService) : base(communicationService, new ApiVersion(0, 1))
		{
		}

		public async Task<ApiRequestResult<KeycardTemplateDto>> GetKeycardTemplateAsync(int organisationId, int id, CancellationToken cancellationToken = default)
		{
			return await GetResourceAsync<KeycardTemplateDto>(FormatResourceUrl("organisation/{0}/keycardTemplates/{1}", organisationId, id), null, cancellationToken);
		}

		/// <summary>
		/// Forwards null search terms and a null filter, so only paging, ordering and an empty
		/// search parameter reach the server.
		/// </summary>
		public async Task<ApiRequestResult<PageDto<KeycardTemplateDto>>> GetKeycardTemplatesAsync(int organisationId, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, CancellationToken cancellationToken = default)
		{
			return await GetKeycardTemplatesAsync(organisationId, pageIndex, pageSize, orderBy, null, null, cancellationToken);
		}

		/// <summary>
		/// Paging, ordering and search are always sent, and null search terms become an empty
		/// string. Each filter field is appended only when set: string fields are skipped when null
		/// or empty, date fields only when null, and a null filter skips them all. For example, a
		/// filter with Name "A" and only CreatedAfter set yields six parameters: pageIndex,
		/// pageSize, orderBy, search, name and createdAfter.
		/// </summary>
		public async Task<ApiRequestResult<PageDto<KeycardTemplateDto>>> GetKeycardTemplatesAsync(int organisationId, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, string searchTerms = default, KeycardTemplateRequestFilter filter = null, CancellationToken cancellationToken = default)
		{
			var queryParameters = new List<QueryParameter>()
			{
				new QueryParameter("pageIndex", pageIndex),
				new QueryParameter("pageSize", pageSize),
				new QueryParameter("orderBy", orderBy.ToQueryParameterValueString()),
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

			return await GetResourceAsync<PageDto<KeycardTemplateDto>>(FormatResourceUrl("organisation/{0}/keycardTemplates", organisationId), queryParameters, cancellationToken);
		}

		/// <summary>
		/// A null dto throws ArgumentNullException before any request is made. After that, any
		/// exception thrown while sending or reading, such as a cancellation exception, is caught
		/// and returned as an Error result.
		/// </summary>
		public async Task<ApiRequestResult<KeycardTemplateDto>> AddKeycardTemplateAsync(int organisationId, AddKeycardTemplateDto dto, CancellationToken cancellationToken = default)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));

			try
			{
				var result = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/keycardTemplates", organisationId), dto, cancellationToken).ConfigureAwait(false);

				if (result.IsSuccessStatusCode)
					return ApiRequestResult<KeycardTemplateDto>.Ok(await result.DeserializeJsonContent<KeycardTemplateDto>());

				// The status code selects the RequestError, and the body is read as validation
				// problem details so the caller gets the server's reasons.
				var requestError = result.StatusCodeToRequestError();
				var errorDetails = await result.DeserializeJsonContent<Resources.ValidationProblemDetails>().ConfigureAwait(false);

				return ApiRequestResult<KeycardTemplateDto>.Error(requestError, errorDetails);
			}
			catch (Exception ex)
			{
				return ApiRequestResult<KeycardTemplateDto>.Error(ex);
			}
		}

		/// <summary>
		/// Sends the changes as a JSON POST to the single-template URL.
		/// </summary>
		public async Task<ApiRequestResult<KeycardTemplateDto>> UpdateKeycardTemplateAsync(int organisationId, int id, UpdateKeycardTemplateDto dto, CancellationToken cancellationToken = default)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));

			try
			{
				var result = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/keycardTemplates/{1}", organisationId, id), dto, cancellationToken).ConfigureAwait(false);

				if (result.IsSuccessStatusCode)
				{
					var updateResult = await result.DeserializeJsonContent<KeycardTemplateDto>();

					// A success status whose body deserializes to null is reported as
					// ParseResponseError with no details rather than Ok.
					return updateResult != null ? ApiRequestResult<KeycardTemplateDto>.Ok(updateResult) : ApiRequestResult<KeycardTemplateDto>.Error(RequestError.ParseResponseError, null);
				}

				var requestError = result.StatusCodeToRequestError();
				var errorDetails = await result.DeserializeJsonContent<Resources.ValidationProblemDetails>().ConfigureAwait(false);

				return ApiRequestResult<KeycardTemplateDto>.Error(requestError, errorDetails);
			}
			catch (Exception ex)
			{
				return ApiRequestResult<KeycardTemplateDto>.Error(ex);
			}
		}

		/// <summary>
		/// Uses the non-generic result because no body is read on success. Failures follow the same
		/// status-to-error mapping as add and update.
		/// </summary>
		public async Task<ApiRequestResult> DeleteKeycardTemplateAsync(int organisationId, int id, CancellationToken cancellationToken = default)
		{
			try
			{
				var result = await communicationService.DeleteAsync(FormatResourceUrl("organisation/{0}/keycardTemplates/{1}", organisationId, id), cancellationToken).ConfigureAwait(false);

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
