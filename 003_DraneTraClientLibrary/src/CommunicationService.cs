/*
 * Sends GET, POST and DELETE requests through one HttpClient, building each URL from BaseUrl, a
 * resource path and URL-encoded query parameters. SetTokens puts the access token into the
 * client's default Authorization header, so it applies to every later request. On a 401
 * Unauthorized response, each send method calls TryRefreshToken, which invokes the caller-supplied
 * TokenRefresher, and repeats the request once if that reports success. Non-success responses are
 * returned to the caller. Exceptions from sending are logged and rethrown.
 */
using DraneTra.ClientLibrary.Resources;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace DraneTra.ClientLibrary
{
	public class CommunicationService : ICommunicationService
	{
		/// <summary>
		/// One client serves the whole lifetime of this service, and its default headers carry the
		/// access token to every request.
		/// </summary>
		private readonly HttpClient client;
		private readonly ILogger<ICommunicationService> logger;
		private string baseUrl = "";

		public CommunicationService(string baseUrl, ILogger<ICommunicationService> logger = null)
		{
			BaseUrl = baseUrl;
			// A null logger is replaced by a no-op logger, so the logging calls below need no null
			// checks.
			this.logger = logger ?? NullLogger<ICommunicationService>.Instance;

			client = new HttpClient();
		}

		//
		// Properties
		//

		public string BaseUrl
		{
			get { return baseUrl; }
			// Null is rejected, but an empty string is kept; URLs are then built from the resource
			// alone.
			set { baseUrl = value ?? throw new ArgumentNullException(nameof(BaseUrl)); }
		}
		public string AccessToken { get; private set; }
		public string RefreshToken { get; private set; }
		/// <summary>
		/// Receives the current access and refresh tokens and returns true when a retry should be
		/// made. The retry reuses the client's default headers, so a new token takes effect only if
		/// the Authorization header is updated before this returns, for example through SetTokens.
		/// </summary>
		public Func<string, string, CancellationToken, Task<bool>> TokenRefresher { get; set; }

		//
		// Methods
		//

		public void SetTokens(string accessToken, string refreshToken)
		{
			AccessToken = accessToken;
			RefreshToken = refreshToken;

			// Changing the default header affects all requests this client sends afterwards,
			// including retries.
			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
		}

		public void ClearTokens()
		{
			client.DefaultRequestHeaders.Authorization = null;
		}

		//
		// Private Methods
		//

		private string GetResourceUrl(string resource, IEnumerable<QueryParameter> queryParameters)
		{
			// Example: BaseUrl "root/", resource "/items" and parameters ("q", "a b") and ("page",
			// 2) give "root/items?q=a+b&page=2"; keys are appended without encoding.
			string resourceUrl = string.IsNullOrEmpty(resource) ? BaseUrl : CombineUrls(BaseUrl, resource);

			if (queryParameters != null)
			{
				string separator = "?";

				foreach (var param in queryParameters)
				{
					// DateTime values use the round-trip "o" format, so their full precision and
					// kind are kept. Every other value goes through ToString, and a null value
					// becomes empty.
					if (param.Value is DateTime value)
					{
						resourceUrl += string.Format("{0}{1}={2}", separator, param.Key, WebUtility.UrlEncode(value.ToString("o")));
					}
					else
					{
						resourceUrl += string.Format("{0}{1}={2}", separator, param.Key, WebUtility.UrlEncode(param.Value?.ToString() ?? ""));
					}

					separator = "&";
				}
			}

			return resourceUrl;
		}

		/// <summary>
		/// Joins parts with exactly one slash at each join, so ("a/", "/b") gives "a/b". An empty
		/// leading part is replaced by the next part as it stands, and a null part throws an
		/// exception that names its index.
		/// </summary>
		private static string CombineUrls(params string[] urls)
		{
			if (urls == null)
			{
				throw new ArgumentNullException(nameof(urls));
			}

			var result = "";
			for (int i = 0; i < urls.Length; ++i)
			{
				if (urls[i] == null)
				{
					throw new ArgumentNullException($"{nameof(urls)}[{i}]");
				}

				if (result.Length == 0)
				{
					result = urls[i];
				}
				else
				{
					result = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", result.TrimEnd('/'), urls[i].TrimStart('/'));
				}
			}

			return result;
		}

		private async Task<bool> TryRefreshToken(CancellationToken cancellationToken)
		{
			// A refresh is attempted only when both tokens and a refresher are present; otherwise
			// the 401 response is returned unchanged.
			if (AccessToken != null && RefreshToken != null && TokenRefresher != null)
			{
				logger.LogDebug("{0} - Try refreshing access token.", nameof(TryRefreshToken));

				try
				{
					var tokenRefreshed = await TokenRefresher(AccessToken, RefreshToken, cancellationToken);
					logger.LogDebug(tokenRefreshed == true ? "{0} - Token refreshed." : "{0} - Could not refresh token.", nameof(TryRefreshToken));
					return tokenRefreshed;
				}
				catch
				{
					// Exceptions from the refresher are swallowed and treated as a failed refresh,
					// so the caller receives the original 401 response.
					return false;
				}
			}

			return false;
		}

		//
		// Implement ICommunicationService
		//

		public Task<HttpResponseMessage> GetAsync(string resource, CancellationToken cancellationToken = default(CancellationToken))
		{
			// Overloads without query parameters pass null, which leaves the URL without a query
			// string.
			return GetAsync(resource, null, cancellationToken);
		}

		public async Task<HttpResponseMessage> GetAsync(string resource, IEnumerable<QueryParameter> queryParameters, CancellationToken cancellationToken = default(CancellationToken))
		{
			string resourceURL = GetResourceUrl(resource, queryParameters);
			try
			{
				logger.LogDebug("{0} - URL: {1}", nameof(GetAsync), resourceURL);

				var response = await client.GetAsync(resourceURL, cancellationToken);
				logger.LogDebug("{0} - URL: {1} - Response status code: {2}", nameof(GetAsync), resourceURL, response.StatusCode);

				// Only a 401 triggers a refresh, and at most one retry is made; if the retry also
				// gets a 401, that response is returned.
				bool retry = response.StatusCode == HttpStatusCode.Unauthorized;
				if (retry)
				{
					retry = await TryRefreshToken(cancellationToken);
				}
				if (retry)
				{
					logger.LogDebug("{0} - URL: {1} - Retry request", nameof(GetAsync), resourceURL);
					response = await client.GetAsync(resourceURL, cancellationToken);
					logger.LogDebug("{0} - URL: {1} - Response status code: {2}", nameof(GetAsync), resourceURL, response.StatusCode);
				}

				return response;
			}
			catch (Exception ex)
			{
				// Exceptions from sending are logged together with their inner message and then
				// rethrown with the original stack.
				logger.LogDebug("{0} - URL: {1} - Exception: {2}", nameof(GetAsync), resourceURL, ex.Message);
				if (ex.InnerException != null)
				{
					logger.LogDebug("{0} - URL: {1} - Inner Exception: {2}", nameof(GetAsync), resourceURL, ex.InnerException.Message);
				}
				throw;
			}
		}

		public Task<HttpResponseMessage> PostAsync(string resource, CancellationToken cancellationToken = default(CancellationToken))
		{
			return PostAsync(resource, null, cancellationToken);
		}

		public async Task<HttpResponseMessage> PostAsync(string resource, IEnumerable<QueryParameter> queryParameters, CancellationToken cancellationToken = default(CancellationToken))
		{
			string resourceURL = GetResourceUrl(resource, queryParameters);
			try
			{
				logger.LogDebug("{0} - URL: {1}", nameof(PostAsync), resourceURL);

				// The POST carries no body.
				var response = await client.PostAsync(resourceURL, null, cancellationToken);
				logger.LogDebug("{0} - URL: {1} - Response status code: {2}", nameof(PostAsync), resourceURL, response.StatusCode);

				bool retry = response.StatusCode == HttpStatusCode.Unauthorized;
				if (retry)
				{
					retry = await TryRefreshToken(cancellationToken);
				}
				if (retry)
				{
					logger.LogDebug("{0} - URL: {1} - Retry request", nameof(PostAsync), resourceURL);
					response = await client.PostAsync(resourceURL, null, cancellationToken);
					logger.LogDebug("{0} - URL: {1} - Response status code: {2}", nameof(PostAsync), resourceURL, response.StatusCode);
				}

				return response;
			}
			catch (Exception ex)
			{
				logger.LogDebug("{0} - URL: {1} - Exception: {2}", nameof(PostAsync), resourceURL, ex.Message);
				if (ex.InnerException != null)
				{
					logger.LogDebug("{0} - URL: {1} - Inner Exception: {2}", nameof(PostAsync), resourceURL, ex.InnerException.Message);
				}
				throw;
			}
		}

		public Task<HttpResponseMessage> PostAsJsonAsync<T>(string resource, T data, CancellationToken cancellationToken = default(CancellationToken))
		{
			return PostAsJsonAsync(resource, data, null, cancellationToken);
		}

		public async Task<HttpResponseMessage> PostAsJsonAsync<T>(string resource, T data, IEnumerable<QueryParameter> queryParameters, CancellationToken cancellationToken = default(CancellationToken))
		{
			string resourceURL = GetResourceUrl(resource, queryParameters);
			try
			{
				// The body is serialized once, and the same string is reused if the request is
				// retried.
				string jsonString = JsonConvert.SerializeObject(data);
				var content = new StringContent(jsonString);
				content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

				logger.LogDebug("{0} - URL: {1}", nameof(PostAsJsonAsync), resourceURL);
				// The serialized body is logged only at trace level, so it appears only when trace
				// logging is enabled.
				logger.LogTrace("{0} - URL: {1} - Content: {2}", nameof(PostAsJsonAsync), resourceURL, jsonString);

				var response = await client.PostAsync(resourceURL, content, cancellationToken);
				logger.LogDebug("{0} - URL: {1} - Response status code: {2}", nameof(PostAsJsonAsync), resourceURL, response.StatusCode);

				bool retry = response.StatusCode == HttpStatusCode.Unauthorized;
				if (retry)
				{
					retry = await TryRefreshToken(cancellationToken);
				}
				if (retry)
				{
					logger.LogDebug("{0} - URL: {1} - Retry request", nameof(PostAsJsonAsync), resourceURL);
					// A new content object is built for the retry instead of resending the one the
					// first request already used.
					content = new StringContent(jsonString);
					content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
					response = await client.PostAsync(resourceURL, content, cancellationToken);
					logger.LogDebug("{0} - URL: {1} - Response status code: {2}", nameof(PostAsJsonAsync), resourceURL, response.StatusCode);
				}

				return response;
			}
			catch (Exception ex)
			{
				logger.LogDebug("{0} - URL: {1} - Exception: {2}", nameof(PostAsJsonAsync), resourceURL, ex.Message);
				if (ex.InnerException != null)
				{
					logger.LogDebug("{0} - URL: {1} - Inner Exception: {2}", nameof(PostAsJsonAsync), resourceURL, ex.InnerException.Message);
				}
				throw;
			}
		}

		public Task<HttpResponseMessage> DeleteAsync(string resource, CancellationToken cancellationToken = default(CancellationToken))
		{
			return DeleteAsync(resource, null, cancellationToken);
		}

		public async Task<HttpResponseMessage> DeleteAsync(string resource, IEnumerable<QueryParameter> queryParameters, CancellationToken cancellationToken = default(CancellationToken))
		{
			string resourceURL = GetResourceUrl(resource, queryParameters);
			try
			{
				logger.LogDebug("{0} - URL: {1}", nameof(DeleteAsync), resourceURL);

				var response = await client.DeleteAsync(resourceURL, cancellationToken);
				logger.LogDebug("{0} - URL: {1} - Response status code: {2}", nameof(DeleteAsync), resourceURL, response.StatusCode);

				bool retry = response.StatusCode == HttpStatusCode.Unauthorized;
				if (retry)
				{
					retry = await TryRefreshToken(cancellationToken);
				}
				if (retry)
				{
					logger.LogDebug("{0} - URL: {1} - Retry request", nameof(DeleteAsync), resourceURL);
					response = await client.DeleteAsync(resourceURL, cancellationToken);
					logger.LogDebug("{0} - URL: {1} - Response status code: {2}", nameof(DeleteAsync), resourceURL, response.StatusCode);
				}

				return response;
			}
			catch (Exception ex)
			{
				logger.LogDebug("{0} - URL: {1} - Exception: {2}", nameof(DeleteAsync), resourceURL, ex.Message);
				if (ex.InnerException != null)
				{
					logger.LogDebug("{0} - URL: {1} - Inner Exception: {2}", nameof(DeleteAsync), resourceURL, ex.InnerException.Message);
				}
				throw;
			}
		}
	}
}
