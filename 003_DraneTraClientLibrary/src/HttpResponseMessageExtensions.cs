/*
 * Classifies HTTP responses by status code into RequestError values and reads their JSON bodies
 * with Newtonsoft.Json, in a throwing form and a non-throwing form.
 */
using DraneTra.ClientLibrary.Resources;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace DraneTra.ClientLibrary
{
	public static class HttpResponseMessageExtensions
	{
		//
		// Helpers
		//

		public static bool IsBadRequestStatusCode(this HttpResponseMessage message)
		{
			return (int)message.StatusCode >= 400 && (int)message.StatusCode < 500;
		}

		public static bool IsInternalServerErrorStatusCode(this HttpResponseMessage message)
		{
			return (int)message.StatusCode >= 500;
		}

		public static RequestError StatusCodeToRequestError(this HttpResponseMessage message)
		{
			// Checks run in this order: 2xx gives None and 500 or above gives InternalServerError.
			// 401, 403 and 404 get their own values and any other 4xx gives BadRequest. Remaining
			// codes, such as 304, give Unknown.
			if (message.IsSuccessStatusCode) return RequestError.None;
			if (message.IsInternalServerErrorStatusCode()) return RequestError.InternalServerError;

			if (message.IsBadRequestStatusCode())
			{
				switch (message.StatusCode)
				{
					case HttpStatusCode.Unauthorized:
						return RequestError.Unauthorized;

					case HttpStatusCode.NotFound:
						return RequestError.ResourceNotFound;

					case HttpStatusCode.Forbidden:
						return RequestError.Forbidden;

					default:
						return RequestError.BadRequest;
				}
			}

			return RequestError.Unknown;
		}

		public static async Task<T> DeserializeJsonContent<T>(this HttpResponseMessage message)
		{
			// A null message or null content yields default(T); malformed JSON throws from
			// JsonConvert.
			if (message?.Content == null) return default(T);

			return JsonConvert.DeserializeObject<T>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));
		}

		public static async Task<T> TryDeserializeJsonContent<T>(this HttpResponseMessage message)
		{
			// Works like DeserializeJsonContent, but any failure, including an unreadable body,
			// yields default(T), so ApiBase receives null validation details instead of an
			// exception.
			try
			{
				if (message?.Content == null) return default(T);

				return JsonConvert.DeserializeObject<T>(await message.Content.ReadAsStringAsync().ConfigureAwait(false));
			}
			catch
			{
				return default(T);
			}
		}
	}
}
