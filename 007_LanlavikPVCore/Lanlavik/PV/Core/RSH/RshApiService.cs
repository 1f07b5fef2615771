using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.RSH;
using Microsoft.Extensions.Configuration;

namespace Lanlavik.PV.Core.RSH
{
    /// <summary>
    /// The plots of an RSH computation, read from the database (<see cref="RshApiDalService.LoadPlots"/>), and the address
    /// and credentials of the Cynebex quality API, from the settings the host gives (<see cref="Initialize"/>, section
    /// <c>CynebexQualityRsh</c>: <c>Url</c>, <c>Login</c>, <c>Password</c>; the settings point at 127.0.0.1).
    /// </summary>
    public class RshApiService : IRshApiService
    {
        private static CynebexQualityRshApiAuthenticate _authenticate;

        /// <summary>Reads the API's address and credentials; with no address the API stays unknown.</summary>
        public static void Initialize(IConfiguration configuration)
        {
            string url = configuration["CynebexQualityRsh:Url"];
            _authenticate = string.IsNullOrEmpty(url) ? null : new CynebexQualityRshApiAuthenticate
            {
                Url = url,
                Login = configuration["CynebexQualityRsh:Login"] ?? string.Empty,
                Password = configuration["CynebexQualityRsh:Password"] ?? string.Empty
            };
        }

        public BusinessResult<List<CynebexQualityRshInputPlot>> LoadPlots(HashSet<Guid> plotIds)
        {
            return RshApiDalService.LoadPlots(plotIds, null);
        }

        /// <summary>The API's address and credentials; an error (the API's "not found" one) when none are set.</summary>
        public BusinessResult<CynebexQualityRshApiAuthenticate> LoadAuthenticate()
        {
            var result = new BusinessResult<CynebexQualityRshApiAuthenticate>();
            if (_authenticate == null)
            {
                var errorInformation = RshHelper.FixApiError(System.Net.HttpStatusCode.NotFound);
                result.AddError(errorInformation.Item1, errorInformation.Item2);
                return result;
            }
            result.Value = _authenticate;
            return result;
        }
    }
}
