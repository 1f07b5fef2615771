/*
 * Turns a set of plot ids into one int per Guid plus error strings; Dispose is declared directly,
 * not through IDisposable.
 */
using Lanlavik.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.RSH
{
    /// <summary>Contract of the service CynebexQualityRshManagerService.</summary>
    public interface ICynebexQualityRshManagerService
    {
        BusinessResult<(Dictionary<Guid, int> RshData, string[] Errors)> GetRshData(HashSet<Guid> plotIds);

        void Dispose();
    }
}
