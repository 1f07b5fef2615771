using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.RSH;

namespace Lanlavik.PV.Core.RSH
{
    /// <summary>What the RSH computation needs before calling the Cynebex quality API: the plots to send and how to sign
    /// in.</summary>
    public interface IRshApiService
    {
        BusinessResult<List<CynebexQualityRshInputPlot>> LoadPlots(HashSet<Guid> plotIds);

        BusinessResult<CynebexQualityRshApiAuthenticate> LoadAuthenticate();
    }
}
