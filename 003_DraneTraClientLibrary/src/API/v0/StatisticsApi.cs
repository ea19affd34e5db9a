/*
 * Client for the organisation statistics endpoint. It builds on ApiBase with API version 0.1. The
 * request goes through the inherited GetResourceAsync, which wraps the outcome in an
 * ApiRequestResult.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Statistics;
using DraneTra.ClientLibrary.Extensions;
using DraneTra.ClientLibrary.Resources;

namespace DraneTra.ClientLibrary.API.v0
{
  public class StatisticsApi : ApiBase, IStatisticsApi
  {
    public StatisticsApi(ICommunicationService communicationService) : base(communicationService, new ApiVersion(0, 1)) { }

    public async Task<ApiRequestResult<StatisticsDto>> GetUsageStatisticsAsync(int organisationId, bool includeHidden = true, CancellationToken cancellationToken = default)
    {
      // includeHidden is sent as a query parameter and defaults to true, so by default the request
      // asks for hidden entries to be included.
      var queryStringParameters = new List<QueryParameter> {new QueryParameter("includeHidden", includeHidden)};
      return await GetResourceAsync<StatisticsDto>(FormatResourceUrl("organisation/{0}/statistics", organisationId), queryStringParameters, cancellationToken);
    }
  }
}
