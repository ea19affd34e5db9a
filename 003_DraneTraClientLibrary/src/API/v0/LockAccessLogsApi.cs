/*
 * Turns the lock access log endpoints of one organisation into typed async calls that return
 * ApiRequestResult values instead of raw HTTP responses. The two read calls go through the base
 * class's GetResourceAsync, and the short list overload forwards to the full one, so both build
 * their query the same way. Adding a log posts the dto as JSON through the inherited
 * communicationService and reads the response here: a success body becomes the new log, any other
 * status becomes a RequestError with whatever validation problem details the body holds, and an
 * exception becomes an error result.
 */
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs;
using DraneTra.ClientLibrary.Extensions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DraneTra.ClientLibrary.API.v0
{
	/// <summary>
	/// Lock access log endpoints under one organisation, pinned to API version 0.1 through the
	/// base class; every request path is formed under "organisation/{id}/lockaccesslogs".
	/// </summary>
	public class LockAccessLogsApi : ApiBase, ILockAccessLogsApi
	{
		/// <summary>
		/// The service is kept by ApiBase; AddLockAccessLogAsync later uses it directly through the
		/// inherited communicationService field.
		/// </summary>
		public LockAccessLogsApi(ICommunicationService communicationService) : base(communicationService, new ApiVersion(0, 1))
		{
		}

		public async Task<ApiRequestResult<LockAccessLogDto>> GetLockAccessLogAsync(int organisationId, int id, CancellationToken cancellationToken = default)
		{
			// No query parameters are passed: the organisation and log ids in the path are all the
			// request carries.
			return await GetResourceAsync<LockAccessLogDto>(FormatResourceUrl("organisation/{0}/lockaccesslogs/{1}", organisationId, id), null, cancellationToken);
		}

		public async Task<ApiRequestResult<PageDto<LockAccessLogDto>>> GetLockAccessLogsAsync(int organisationId, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, bool includeHidden = true, CancellationToken cancellationToken = default)
		{
			// Null search terms and a null filter mean the full overload sends search with an
			// empty value and adds no filter entries, e.g. organisation 7 with defaults gives only
			// pageIndex 1, pageSize 100, orderBy, includeHidden true and search "".
			return await GetLockAccessLogsAsync(organisationId, pageIndex, pageSize, orderBy, includeHidden, null, null, cancellationToken);
		}

		/// <summary>
		/// Paging, sort, hidden flag and search are always sent, even at their defaults; filter
		/// fields are added only when set, and each barrel index and action becomes its own
		/// repeated parameter.
		/// </summary>
		public async Task<ApiRequestResult<PageDto<LockAccessLogDto>>> GetLockAccessLogsAsync(int organisationId, int pageIndex = 1, int pageSize = 100, IEnumerable<OrderByParameter> orderBy = null, bool includeHidden = true, string searchTerms = null, LockAccessLogRequestFilter filter = null, CancellationToken cancellationToken = default)
		{
			var queryParameters = new List<QueryParameter>()
			{
				new QueryParameter("pageIndex", pageIndex),
				new QueryParameter("pageSize", pageSize),
				new QueryParameter("orderBy", orderBy.ToQueryParameterValueString()),
				new QueryParameter("includeHidden", includeHidden),
				new QueryParameter("search", searchTerms ?? "")
			};

			// A null filter makes every filter?.X check fail, so only the five base entries are
			// sent; a set value goes out unchecked, with no range test here.
			if (filter?.LockId != null)
				queryParameters.Add(new QueryParameter("lockId", filter.LockId));

			if (filter?.UserId != null)
				queryParameters.Add(new QueryParameter("userId", filter.UserId));

			if (filter?.LockBarrelId != null)
				queryParameters.Add(new QueryParameter("lockBarrelId", filter.LockBarrelId));

			// A list of {0, 2} adds two entries both named lockBarrelIndex, with 0 and 2 in list
			// order; an empty list adds none.
			if (filter?.LockBarrelIndices != null)
				foreach (var index in filter.LockBarrelIndices)
					queryParameters.Add(new QueryParameter("lockBarrelIndex", index));

			if (filter?.Actions != null)
				foreach (var action in filter.Actions)
					queryParameters.Add(new QueryParameter("action", action));

			// An empty string counts as unset here and is left out, unlike search above, which is
			// always present.
			if (!string.IsNullOrEmpty(filter?.LockBarrelDescription))
				queryParameters.Add(new QueryParameter("lockBarrelDescription", filter.LockBarrelDescription));

			if (!string.IsNullOrEmpty(filter?.LockName))
				queryParameters.Add(new QueryParameter("lockName", filter.LockName));

			if (!string.IsNullOrEmpty(filter?.UserFullName))
				queryParameters.Add(new QueryParameter("userFullName", filter.UserFullName));

			// The DateTime is handed to QueryParameter as it is; this method does no formatting or
			// time-zone conversion.
			if (filter?.After != null)
				queryParameters.Add(new QueryParameter("after", filter.After));

			if (filter?.Before != null)
				queryParameters.Add(new QueryParameter("before", filter.Before));

			return await GetResourceAsync<PageDto<LockAccessLogDto>>(FormatResourceUrl("organisation/{0}/lockaccesslogs", organisationId), queryParameters, cancellationToken);
		}

		/// <summary>
		/// A null dto throws before any request; every other failure comes back as an error result.
		/// </summary>
		public async Task<ApiRequestResult<LockAccessLogDto>> AddLockAccessLogAsync(int organisationId, AddLockAccessLogDto dto, CancellationToken cancellationToken = default)
		{
			// This check sits outside the try, so the ArgumentNullException reaches the caller
			// instead of being turned into an error result.
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));

			try
			{
				var result = await communicationService.PostAsJsonAsync(FormatResourceUrl("organisation/{0}/lockaccesslogs", organisationId), dto, cancellationToken).ConfigureAwait(false);

				// IsSuccessStatusCode is true for any 2xx status, so any 2xx answer has its body
				// read as the created log.
				if (result.IsSuccessStatusCode)
					return ApiRequestResult<LockAccessLogDto>.Ok(await result.DeserializeJsonContent<LockAccessLogDto>());

				// The status is mapped before the body is read, so the error result carries both
				// the RequestError and any validation details from the body.
				var requestError = result.StatusCodeToRequestError();
				var errorDetails = await result.TryDeserializeJsonContent<Resources.ValidationProblemDetails>().ConfigureAwait(false);

				return ApiRequestResult<LockAccessLogDto>.Error(requestError, errorDetails);
			}
			catch (Exception ex)
			{
				// Any exception thrown inside the try, from the send or from either read, ends up
				// here, so callers inspect the result instead of catching.
				return ApiRequestResult<LockAccessLogDto>.Error(ex);
			}
		}
	}
}
