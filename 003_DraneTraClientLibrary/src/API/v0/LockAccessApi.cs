/*
 * Exposes two lock-access calls, key request and offline access data retrieval, as POSTs to fixed
 * lockaccess URLs without an organisation id. Each returns an ApiRequestResult: a success body is
 * deserialized to the expected DTO type, and other statuses become a RequestError. Problem details
 * for those errors are read through TryDeserializeJsonContent.
 */
using DraneTra.ClientLibrary.API.v0.DTO.LockAccess;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DraneTra.ClientLibrary.API.v0
{
	public class LockAccessApi : ApiBase, ILockAccessApi
	{
		public LockAccessApi(ICommunicationService communicationService) : base(communicationService, new ApiVersion(0, 1))
		{
		}

		/// <summary>
		/// A null dto throws before the request is sent. Any exception after that, including one
		/// from cancellation, is returned as an Error result.
		/// </summary>
		public async Task<ApiRequestResult<LockAccessDto>> RequestKeyAsync(RequestKeyDto dto, CancellationToken cancellationToken = default)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));

			try
			{
				var result = await communicationService.PostAsJsonAsync(FormatResourceUrl("lockaccess/request-key"), dto, cancellationToken).ConfigureAwait(false);

				if (result.IsSuccessStatusCode)
					return ApiRequestResult<LockAccessDto>.Ok(await result.DeserializeJsonContent<LockAccessDto>());

				var requestError = result.StatusCodeToRequestError();
				var errorDetails = await result.TryDeserializeJsonContent<Resources.ValidationProblemDetails>().ConfigureAwait(false);

				return ApiRequestResult<LockAccessDto>.Error(requestError, errorDetails);
			}
			catch (Exception ex)
			{
				return ApiRequestResult<LockAccessDto>.Error(ex);
			}
		}
		
		/// <summary>
		/// Posts with no request body and expects a JSON list of offline access lock records on
		/// success. Failures map the same way as in RequestKeyAsync.
		/// </summary>
		public async Task<ApiRequestResult<List<OfflineAccessLockDto>>> RequestOfflineAccessDataAsync(CancellationToken cancellationToken = default)
		{
			try
			{
				var result = await communicationService.PostAsync(FormatResourceUrl("lockaccess/request-offline-access-data"), cancellationToken).ConfigureAwait(false);

				if (result.IsSuccessStatusCode)
					return ApiRequestResult<List<OfflineAccessLockDto>>.Ok(await result.DeserializeJsonContent<List<OfflineAccessLockDto>>());

				var requestError = result.StatusCodeToRequestError();
				var errorDetails = await result.TryDeserializeJsonContent<Resources.ValidationProblemDetails>().ConfigureAwait(false);

				return ApiRequestResult<List<OfflineAccessLockDto>>.Error(requestError, errorDetails);
			}
			catch (Exception ex)
			{
				return ApiRequestResult<List<OfflineAccessLockDto>>.Error(ex);
			}
		}
	}
}
