/*
 * Base for API groups that read typed resources through a shared communication service and report
 * every outcome as a result object rather than an exception. FormatResourceUrl builds each
 * resource path with the API version as its first segment. The communication service then adds its
 * base URL and query string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.Resources;

namespace DraneTra.ClientLibrary
{
	public class ApiBase
	{
		protected readonly ICommunicationService communicationService;

		public ApiBase(ICommunicationService communicationService, ApiVersion apiVersion)
		{
			this.communicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));
			ApiVersion = apiVersion;
		}

		//
		// Properties
		//

		public ApiVersion ApiVersion { get; }

		//
		// Helpers
		//

		protected Task<ApiRequestResult<T>> GetResourceAsync<T>(string resource, CancellationToken cancellationToken)
		{
			return GetResourceAsync<T>(resource, null, cancellationToken);
		}

		/// <summary>
		/// Every exception, whether from sending, parsing or cancellation, is caught and returned
		/// as an error result, so callers check Succeeded instead of catching.
		/// </summary>
		protected async Task<ApiRequestResult<T>> GetResourceAsync<T>(string resource, IEnumerable<QueryParameter> queryParameters, CancellationToken cancellationToken = default(CancellationToken))
		{
			try
			{
				var httpResult = await communicationService.GetAsync(resource, queryParameters, cancellationToken);
				if (httpResult.IsSuccessStatusCode == true)
				{
					var data = await httpResult.DeserializeJsonContent<T>();
					// A success response whose body deserializes to null, such as an empty body or
					// a literal null, counts as a parse error.
					if (data != null)
					{
						return ApiRequestResult<T>.Ok(data);
					}
					else
					{
						return ApiRequestResult<T>.Error(RequestError.ParseResponseError);
					}
				}
				else
				{
					var requestError = httpResult.StatusCodeToRequestError();
					// Validation details are read only on failure and come back null when the body
					// is missing or fails to parse.
					var validationResults = await httpResult.TryDeserializeJsonContent<ValidationProblemDetails>().ConfigureAwait(false);
					return ApiRequestResult<T>.Error(requestError, validationResults);
				}
			}
			catch (Exception exception)
			{
				return ApiRequestResult<T>.Error(exception);
			}
		}

		/// <summary>
		/// Args are formatted with the invariant culture: with version 1.2, "items/{0}" and 5 give
		/// "v1.2/items/5" on any locale.
		/// </summary>
		protected string FormatResourceUrl(string resourceUrl, params object[] args)
		{
			return Url.CombineParts(ApiVersion.ToString(), string.Format(CultureInfo.InvariantCulture, resourceUrl, args));
		}
	}
}
