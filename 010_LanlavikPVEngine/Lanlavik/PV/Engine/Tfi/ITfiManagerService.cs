/*
 * Declares the operations callers use to compute TFI values for a plot filter, mark not-applicable
 * ones, find supply actions and pending computations per id, check a harvest year and reset
 * warnings. Every method returns a BusinessResult that carries errors and, where typed, the value.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Tfi
{
    /// <summary>
    /// Contract of the TFI (treatment frequency index) manager service: the public methods of <see cref="TfiManagerService"/>.
    /// </summary>
    public interface ITfiManagerService
    {
        BusinessResult<Dictionary<Guid, List<Guid>>> FindSupplyActions(HarvestYear harvestyear, List<Guid> farmIds);

        BusinessResult UpdateNotApplicableTfis(PlotFilter filter, bool isHarvestYearValid, ConnectBase connect);

        /// <summary>
        /// domainId and userId are optional and default to null, so callers may pass only the
        /// filter, the harvest-year check flag and the connection.
        /// </summary>
        BusinessResult Compute(PlotFilter filter, bool checkHarvestYear, ConnectBase connect, int? domainId = null, Guid? userId = null);

        BusinessResult<TfiHarvestYearState> CheckHarvestYear(string yearId);

        BusinessResult<Dictionary<Guid, List<Guid>>> FindTfiToCompute(List<Guid> harvesYearIds, List<Guid> farmGroupIds);

        BusinessResult<int> ResetWarnings();
    }
}
