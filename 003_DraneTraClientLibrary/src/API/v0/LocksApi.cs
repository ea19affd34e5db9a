/*
 * Turns the lock endpoints of one organisation into typed async calls returning ApiRequestResult.
 * Reads go through the base class's GetResourceAsync. Writes go through the private helpers: the
 * generic PostAsync for calls that answer with a dto, the untyped PostAsync for the hardware
 * change checks that only report success, and ToResultAsync, shared with DeleteLockAsync, which
 * maps a response to Ok or to an error carrying the mapped status and any validation problem
 * details. Every method that takes a dto throws ArgumentNullException for a null one before any
 * request; after that point exceptions come back as error results.
 */
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Locks;
using DraneTra.ClientLibrary.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DraneTra.ClientLibrary.API.v0
{
	/// <summary>
	/// Lock endpoints under one organisation, pinned to API version 0.1 through the base class;
	/// every request path is formed under "organisation/{id}/locks".
	/// </summary>
	public class LocksApi : ApiBase, ILocksApi
	{
		/// <summary>
		/// The service is kept by ApiBase and used below as the inherited communicationService
		/// field.
		/// </summary>
		public LocksApi(ICommunicationService communicationService) : base(communicationService, new ApiVersion(0, 1))
		{
		}

		/// <summary>
		/// includeKeys is always sent, so the server never has to assume whether keys are wanted.
		/// </summary>
		public async Task<ApiRequestResult<LockDto>> GetLockAsync(int organisationId, int id, bool includeKeys, CancellationToken cancellationToken = default)
		{
			// The single entry holds the bool as given; false is sent as well as true.
			var queryParameters = new List<QueryParameter> { new QueryParameter("includeKeys", includeKeys) };
			return await GetResourceAsync<LockDto>(FormatResourceUrl("organisation/{0}/locks/{1}", organisationId, id), queryParameters, cancellationToken);
		}

		public async Task<ApiRequestResult<PageDto<LockDto>>> GetLocksAsync(int organisationId, bool includeKeys, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, CancellationToken cancellationToken = default)
		{
			// Forwards null search terms and a null filter, so the full overload sends search as
			// "" and no filter entries.
			return await GetLocksAsync(organisationId, includeKeys, pageIndex, pageSize, orderBy, null, null, cancellationToken);
		}

		/// <summary>
		/// Keys, paging, sort and search are always sent, even at their defaults; filter fields are
		/// added only when set.
		/// </summary>
		public async Task<ApiRequestResult<PageDto<LockDto>>> GetLocksAsync(int organisationId, bool includeKeys, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, string searchTerms = null, LockRequestFilter filter = null, CancellationToken cancellationToken = default)
		{
			// These five entries are always present, with includeKeys first; filter entries are
			// appended after them in the order of the checks below.
			var queryParameters = new List<QueryParameter>()
			{
				new QueryParameter("includeKeys", includeKeys),
				new QueryParameter("pageIndex", pageIndex),
				new QueryParameter("pageSize", pageSize),
				new QueryParameter("orderBy", orderBy.ToQueryParameterValueString()),
				new QueryParameter("search", searchTerms ?? "")
			};

			// Text fields use IsNullOrEmpty, so an empty string is treated like an unset field and
			// left out.
			if (!string.IsNullOrEmpty(filter?.SystemId))
				queryParameters.Add(new QueryParameter("systemId", filter.SystemId));

			if (!string.IsNullOrEmpty(filter?.Name))
				queryParameters.Add(new QueryParameter("name", filter.Name));

			if (!string.IsNullOrEmpty(filter?.Address))
				queryParameters.Add(new QueryParameter("address", filter.Address));

			if (!string.IsNullOrEmpty(filter?.CreatedBy))
				queryParameters.Add(new QueryParameter("createdBy", filter.CreatedBy));

			// Each date bound is checked alone, so a CreatedAfter later than CreatedBefore is
			// still sent unchanged.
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

			return await GetResourceAsync<PageDto<LockDto>>(FormatResourceUrl("organisation/{0}/locks", organisationId), queryParameters, cancellationToken);
		}

		/// <summary>
		/// A null dto throws before any request; every other failure comes back as an error result.
		/// </summary>
		public async Task<ApiRequestResult<LockDto>> AddLockAsync(int organisationId, AddLockDto dto, CancellationToken cancellationToken = default)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));

			// A null query parameter list means only the path and the JSON body go out.
			return await PostAsync<LockDto>(FormatResourceUrl("organisation/{0}/locks", organisationId), dto, null, cancellationToken);
		}

		/// <summary>
		/// Updates are sent as POST to the item URL; updateKeys travels as a query parameter and is
		/// always sent.
		/// </summary>
		public async Task<ApiRequestResult<LockDto>> UpdateLockAsync(int organisationId, int id, UpdateLockDto dto, bool updateKeys, CancellationToken cancellationToken = default)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));

			// The flag travels in the query while the dto is the body; both are sent on every
			// update.
			var queryParameters = new List<QueryParameter> { new QueryParameter("updateKeys", updateKeys) };
			return await PostAsync<LockDto>(FormatResourceUrl("organisation/{0}/locks/{1}", organisationId, id), dto, queryParameters, cancellationToken);
		}

		public async Task<ApiRequestResult> DeleteLockAsync(int organisationId, int id, CancellationToken cancellationToken = default)
		{
			try
			{
				// Only the status, and on failure the body's problem details, are used; a success
				// body is not read.
				var result = await communicationService.DeleteAsync(FormatResourceUrl("organisation/{0}/locks/{1}", organisationId, id), cancellationToken).ConfigureAwait(false);
				return await ToResultAsync(result);
			}
			catch (Exception ex)
			{
				// The untyped result carries only the exception, as there is no dto to return.
				return ApiRequestResult.Error(ex);
			}
		}

		public async Task<ApiRequestResult<HardwareConfigurationDataDto>> RequestHardwareConfigurationAsync(int organisationId, int id, RequestHardwareConfigurationDataDto dto, CancellationToken cancellationToken = default)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));

			// A success whose body deserializes to null comes back as ParseResponseError through
			// the generic helper.
			return await PostAsync<HardwareConfigurationDataDto>(FormatResourceUrl("organisation/{0}/locks/{1}/request-hardware-configuration", organisationId, id), dto, null, cancellationToken);
		}

		public async Task<ApiRequestResult<HardwareDisposeDataDto>> RequestHardwareDisposeAsync(int organisationId, int id, RequestHardwareDisposeDataDto dto, CancellationToken cancellationToken = default)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));

			// Same path as the configuration request, with a different last path segment and
			// answer dto.
			return await PostAsync<HardwareDisposeDataDto>(FormatResourceUrl("organisation/{0}/locks/{1}/request-hardware-dispose", organisationId, id), dto, null, cancellationToken);
		}

		public async Task<ApiRequestResult> ValidateHardwareChangeAsync(int organisationId, int id, ValidateHardwareChangeDto dto, CancellationToken cancellationToken = default)
		{
			// No null check here: the untyped helper checks dto before its try, so a null dto
			// still throws to the caller.
			return await PostAsync(FormatResourceUrl("organisation/{0}/locks/{1}/validate-hardware-change", organisationId, id), dto, cancellationToken);
		}

		/// <summary>
		/// Takes the same dto type as ValidateHardwareChangeAsync and differs only in the last path
		/// segment.
		/// </summary>
		public async Task<ApiRequestResult> InvalidateHardwareChangeAsync(int organisationId, int id, ValidateHardwareChangeDto dto, CancellationToken cancellationToken = default)
		{
			return await PostAsync(FormatResourceUrl("organisation/{0}/locks/{1}/invalidate-hardware-change", organisationId, id), dto, cancellationToken);
		}

		//
		// Helpers
		//

		/// <summary>
		/// Posts the dto and reads the typed answer; a success body that yields null is reported as
		/// ParseResponseError, so callers never get Ok with a null lock.
		/// </summary>
		private async Task<ApiRequestResult<T>> PostAsync<T>(string resource, object dto, IEnumerable<QueryParameter> queryParameters, CancellationToken cancellationToken)
		{
			try
			{
				// queryParameters may be null, as AddLockAsync and the hardware requests pass it.
				var result = await communicationService.PostAsJsonAsync(resource, dto, queryParameters, cancellationToken).ConfigureAwait(false);

				if (result.IsSuccessStatusCode)
				{
					var data = await result.DeserializeJsonContent<T>();
					// E.g. a 200 answer whose body deserializes to null gives
					// Error(ParseResponseError) with no details, so Ok always holds a non-null
					// value here.
					return data != null ? ApiRequestResult<T>.Ok(data) : ApiRequestResult<T>.Error(RequestError.ParseResponseError, null);
				}

				// The status is mapped first, then the body is read for validation problem
				// details.
				var requestError = result.StatusCodeToRequestError();
				var errorDetails = await result.TryDeserializeJsonContent<Resources.ValidationProblemDetails>().ConfigureAwait(false);

				return ApiRequestResult<T>.Error(requestError, errorDetails);
			}
			catch (Exception ex)
			{
				// Any exception from the send or the reads is turned into an error result.
				return ApiRequestResult<T>.Error(ex);
			}
		}

		private async Task<ApiRequestResult> PostAsync(string resource, object dto, CancellationToken cancellationToken)
		{
			// Checked before the try, so the ArgumentNullException escapes to the caller.
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));

			try
			{
				// This overload takes no query parameters; only the path and body are sent.
				var result = await communicationService.PostAsJsonAsync(resource, dto, cancellationToken).ConfigureAwait(false);
				return await ToResultAsync(result);
			}
			catch (Exception ex)
			{
				return ApiRequestResult.Error(ex);
			}
		}

		/// <summary>
		/// Static and free of instance state, so the delete and the untyped post share one mapping:
		/// any 2xx status is Ok and its body is ignored.
		/// </summary>
		private static async Task<ApiRequestResult> ToResultAsync(HttpResponseMessage result)
		{
			if (result.IsSuccessStatusCode)
				return ApiRequestResult.Ok();

			// On failure the body is read for validation details before the status is mapped; the
			// error result holds both.
			var errorDetails = await result.TryDeserializeJsonContent<Resources.ValidationProblemDetails>().ConfigureAwait(false);
			return ApiRequestResult.Error(result.StatusCodeToRequestError(), errorDetails);
		}
	}
}
