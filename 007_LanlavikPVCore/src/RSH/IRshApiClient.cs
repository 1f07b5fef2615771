/*
 * Contract fetching corrected remains for plot identifiers through a caller-supplied HttpClient
 * factory.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.RSH;

namespace Lanlavik.PV.Core.RSH
{
  public interface IRshApiClient
  {
    BusinessResult<RshApiResponse> GetCorrectedRemains(IEnumerable<Guid> plotIds, IHttpClientFactory clientFactory);
  }
}
