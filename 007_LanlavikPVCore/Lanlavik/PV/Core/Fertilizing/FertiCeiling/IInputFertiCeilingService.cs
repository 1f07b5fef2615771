/*
 * Declares ferti ceiling add, update and delete, a load that combines LoadingLevel, filter and
 * FertiCeilingInfoLevel, and summaries loaded for FertiCeilingParameters.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling
{
    /// <summary>
    /// Contrat du service InputFertiCeilingService
    /// </summary>
    public interface IInputFertiCeilingService
    {
        BusinessResult AddFertiCeilings(FertiCeilingCollection fertiCeilings);

        BusinessResult DeleteFertiCeilings(List<Guid> ids);

        BusinessResult<FertiCeilingCollection> LoadFertiCeilings(LoadingLevel loadingLevel, FertiCeilingFilter filter, FertiCeilingInfoLevel infoLevel);

        /// <summary>
        /// Update takes the same FertiCeilingInfoLevel type as the load.
        /// </summary>
        BusinessResult UpdateFertiCeilings(FertiCeilingCollection fertiCeilings, FertiCeilingInfoLevel infoLevel);

        BusinessResult<FertiCeilingSummaryCollection> LoadFertiCeilingSummaries(FertiCeilingParameters fertiCeilingParameters);
    }
}
