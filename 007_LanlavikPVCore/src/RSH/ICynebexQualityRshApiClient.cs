/*
 * Declares an HttpClient factory and a disposable client that gets a token and fetches corrected
 * remains from a url and token, returning plot results plus an array of invalid Guid strings.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.RSH;

namespace Lanlavik.PV.Core.RSH
{
  public interface IHttpClientFactory
  {
    System.Net.Http.HttpClient CreateClient();
  }

  public interface ICynebexQualityRshApiClient : IDisposable
  {
    BusinessResult<string> GetToken(CynebexQualityRshApiAuthenticate authenticate);
    BusinessResult<(IEnumerable<RshPlotResult> plots, string[] invalidGuids)> GetCorrectedRemains(string url, string token, List<CynebexQualityRshInputPlot> plots);
  }
}
