/*
 * Declares loading and saving settings per farm and harvest year, deleting settings with no
 * arguments, and mapping plot names to sets of plot codes.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Data;
using System.Collections.Generic;
using System;

namespace Lanlavik.PV.Core.Farmtrack
{
    /// <summary>
    /// Contrat du service FarmtrackService
    /// </summary>
    public interface IFarmtrackService
    {
        BusinessResult<FarmtrackSettings> LoadSettings(Guid farmId, Guid harvestYearId);

        BusinessResult SaveSettings(FarmtrackSettings settings, bool withLastImportDate);

        BusinessResult DeleteSettings();

        BusinessResult<Dictionary<string, HashSet<string>>> LoadPlotCodes(Guid farmId, Guid harvestYearId, HashSet<string> plotNames);
    }
}
