using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Logs;
using DraneTra.ClientLibrary.Extensions;
using DraneTra.ClientLibrary.Resources;

namespace DraneTra.ClientLibrary.API.v0
{
    /// <summary>
    /// Logs API without version
    /// </summary>
    public class LogsApi : ApiBase, ILogsApi
    {
        /// <summary>
        /// Every call made through this class targets API version 0.1, fixed here for all log
        /// requests.
        /// </summary>
        public LogsApi(ICommunicationService communicationService)
            : base(communicationService, new ApiVersion(0, 1))
        {
        }

        /// <summary>
        /// Get a log from organisation asynchronously
        /// </summary>
        /// <param name="organisationId">Organisation identifier</param>
        /// <param name="id">Log identifier</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<LogDto>> GetLogAsync(int organisationId, int id, CancellationToken cancellationToken = default)
        {
            // Neither identifier is range-checked; both are placed into the path as given, so the
            // server decides how to answer unknown or non-positive ids.
            return await GetResourceAsync<LogDto>(FormatResourceUrl("organisation/{0}/logs/{1}", organisationId, id), null, cancellationToken);
        }

        /// <summary>
        /// Get paginated list of logs from organisation with order asynchronously
        /// </summary>
        /// <param name="organisationId">Organisation identifier</param>
        /// <param name="pageIndex">Index of page</param>
        /// <param name="pageSize">Size of page</param>
        /// <param name="orderBy">Ordering options</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<PageDto<LogDto>>> GetLogsAsync(int organisationId, int pageIndex = 1, int pageSize = 100,
            IEnumerable<OrderByParameter> orderBy = null, CancellationToken cancellationToken = default)
        {
            // Passes null for both the search terms and the filter. The overload below turns null
            // search terms into an empty "search" value, so this call still sends all four query
            // parameters.
            return await this.GetLogsAsync(organisationId, pageIndex, pageSize, orderBy, null, null, cancellationToken);
        }

        /// <summary>
        /// Get paginated list of logs from organisation with filter and ordering options asynchronously
        /// </summary>
        /// <param name="organisationId">Organisation identifier</param>
        /// <param name="pageIndex">Index of page</param>
        /// <param name="pageSize">Size of page</param>
        /// <param name="orderBy">Ordering options</param>
        /// <param name="searchTerms">Search terms for searching trough all supported properties</param>
        /// <param name="filter">Filter options</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="ApiRequestResult{T}"/> object</returns>
        public async Task<ApiRequestResult<PageDto<LogDto>>> GetLogsAsync(int organisationId, int pageIndex = 1, int pageSize = 100,
            IEnumerable<OrderByParameter> orderBy = null, string searchTerms = null, LogRequestFilter filter = null,
            CancellationToken cancellationToken = default)
        {
            // These four parameters are always present in the query. "search" becomes an empty
            // string rather than being left out when no terms are given.
            // ToQueryParameterValueString is an extension method, so calling it on a null orderBy
            // is legal C#; what it produces for null is up to the extension.
            var queryParameters = new List<QueryParameter>
            {
                new QueryParameter("pageIndex", pageIndex),
                new QueryParameter("pageSize", pageSize),
                new QueryParameter("orderBy", orderBy.ToQueryParameterValueString()),
                new QueryParameter("search", searchTerms ?? "")
            };

            // The organisation id goes into the path and paging goes into the query. For example,
            // organisation 5 with the defaults requests "organisation/5/logs" with pageIndex=1 and
            // pageSize=100.
            return await GetResourceAsync<PageDto<LogDto>>(FormatResourceUrl("organisation/{0}/logs", organisationId), queryParameters, cancellationToken);
        }
    }
}
