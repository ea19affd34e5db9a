using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DraneTra.ClientLibrary
{
    /// <summary>
    /// Sends HTTP requests against BaseUrl with the stored tokens attached. Each resource is
    /// resolved against BaseUrl, so changing BaseUrl redirects all later calls.
    /// </summary>
    public interface ICommunicationService
    {
        /// <summary>
        /// Root address that every resource path is appended to.
        /// </summary>
        string BaseUrl { get; set; }
        /// <summary>
        /// Read only from outside. The only way to change it is through SetTokens or ClearTokens.
        /// </summary>
        string AccessToken { get; }
        /// <summary>
        /// Read only from outside. It changes together with AccessToken through SetTokens and
        /// ClearTokens.
        /// </summary>
        string RefreshToken { get; }
        /// <summary>
        /// Callback for renewing the tokens. Its two strings match the access and refresh token
        /// pair, and its boolean result reports whether the renewal succeeded.
        /// </summary>
        Func<string, string, CancellationToken, Task<bool>> TokenRefresher { get; set; }

        /// <summary>
        /// Replaces both tokens at the same time, so an access token is never stored beside a
        /// refresh token from a different pair.
        /// </summary>
        void SetTokens(string accessToken, string refreshToken);

        /// <summary>
        /// Drops both tokens. Requests sent after this carry no access token.
        /// </summary>
        void ClearTokens();

        /// <summary>
        ///     Sends an asynchronous GET Http request to the specified resource.
        /// </summary>
        /// <param name="resource">Address of the resource relative to the base url. base url/resource.</param>
        /// <returns>Result of the http request.</returns>
        Task<HttpResponseMessage> GetAsync(string resource, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Sends an asynchronous GET Http request to the specified
        ///     resource and with the specified query parameters.
        /// </summary>
        /// <param name="resource">Address of the resource relative to the base url. base url/resource.</param>
        /// <param name="queryParameters">Query parameters to be included in the request.</param>
        /// <returns>Result of the http request.</returns>
        Task<HttpResponseMessage> GetAsync(string resource,
            IEnumerable<QueryParameter> queryParameters,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Sents an asynchronous POST Http request to the specified resource, containing a JSON payload of the argument data.
        /// </summary>
        /// <typeparam name="T">Type of the data transport object.</typeparam>
        /// <param name="resource">address of the resource relative to the base url. base url/resource.</param>
        /// <param name="data">data transport object containing the JSON payload.</param>
        /// <returns>Result of the http request.</returns>
        Task<HttpResponseMessage> PostAsJsonAsync<T>(string resource,
            T data,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Sents an asynchronous POST Http request to the specified resource, containing a JSON payload of the argument data.
        /// </summary>
        /// <typeparam name="T">Type of the data transport object.</typeparam>
        /// <param name="resource">Address of the resource relative to the base url. base url/resource.</param>
        /// <param name="data">data transport object containing the JSON payload.</param>
        /// <param name="queryParameters">Query parameters to be included in the request.</param>
        /// <returns>Result of the http request.</returns>
        Task<HttpResponseMessage> PostAsJsonAsync<T>(string resource,
            T data,
            IEnumerable<QueryParameter> queryParameters,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Sends an asynchronous POST Http request to the specified resource with an empty payload.
        /// </summary>
        /// <param name="resource">Address of the resource relative to the base url. base url/resource.</param>
        /// <returns>Result of the http request.</returns>
        Task<HttpResponseMessage> PostAsync(string resource, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Sends an asynchronous POST Http request to the specified resource with an empty payload.
        /// </summary>
        /// <param name="resource">Address of the resource relative to the base url. base url/resource.</param>
        /// <param name="queryParameters">Query parameters to be included in the request.</param>
        /// <returns>Result of the http request.</returns>
        Task<HttpResponseMessage> PostAsync(string resource,
            IEnumerable<QueryParameter> queryParameters,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Sends an asynchronous DELETE Http request to the specified resource.
        /// </summary>
        /// <param name="resource">Address of the resource relative to the base url. base url/resource.</param>
        /// <returns>Result of the http request.</returns>
        Task<HttpResponseMessage> DeleteAsync(string resource, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Sends an asynchronous DELETE Http request to the specified resource.
        /// </summary>
        /// <param name="resource">Address of the resource relative to the base url. base url/resource.</param>
        /// <param name="queryParameters">Query parameters to be included in the request.</param>
        /// <returns>Result of the http request.</returns>
        Task<HttpResponseMessage> DeleteAsync(string resource,
            IEnumerable<QueryParameter> queryParameters,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
