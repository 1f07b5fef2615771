/*
 * Checks plots, lists plot ids for a farm and harvest year, loads output treatment data for plots,
 * and returns API infos. Each call reports its outcome through a BusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.KeyVault;
using Lanlavik.PV.Common.Prophyl;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Plot;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Prophyl
{
    /// <summary>
    /// Contrat du service ProphylService
    /// </summary>
    public interface IProphylService
    {
        BusinessResult<List<ProphylResult>> Check(HashSet<Guid> plotIds);

        BusinessResult<List<Guid>> GetPlotIds(Guid farmId, Guid harvestYearId);

        /// <summary>
        /// inputComplete defaults to false, matching the default in
        /// IProphylManagerService.SendData.
        /// </summary>
        BusinessResult<List<ProphylOutputTreatmentData>> Load(List<Guid> plotIds, bool inputComplete = false);

        BusinessResult<ProphylApiInfos> GetApiInfos();
    }
}
