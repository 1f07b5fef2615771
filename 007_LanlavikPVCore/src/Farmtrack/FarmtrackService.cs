/*
 * Exposes the Farmtrack settings load, save and domain-wide delete, plus the plot-code lookup, as
 * service operations. Each call and its arguments go straight to FarmtrackDal, and its
 * BusinessResult is returned unchanged, with no checks or extra logic added here.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Data;
using System.Collections.Generic;
using System;
using IServiceBase = Lanlavik.ServiceModel.IServiceBase;
using ServiceBase = Lanlavik.ServiceModel.ServiceBase;

namespace Lanlavik.PV.Core.Farmtrack
{
    public class FarmtrackService : ServiceBase, IFarmtrackService
    {
        #region Settings

        public BusinessResult<FarmtrackSettings> LoadSettings(Guid farmId, Guid harvestYearId)
        {
            return FarmtrackDal.LoadSettings(farmId, harvestYearId);
        }

        public BusinessResult SaveSettings(FarmtrackSettings settings, bool withLastImportDate)
        {
            return FarmtrackDal.SaveSettings(settings, withLastImportDate);
        }

        public BusinessResult DeleteSettings()
        {
            return FarmtrackDal.DeleteSettings();
        }

        #endregion

        /// <summary>
        /// Returns, for each matching plot name, the set of plot codes found for the farm and
        /// harvest year.
        /// </summary>
        public BusinessResult<Dictionary<string, HashSet<string>>> LoadPlotCodes(Guid farmId, Guid harvestYearId, HashSet<string> plotNames)
        {
            return FarmtrackDal.LoadPlotCodes(farmId, harvestYearId, plotNames);
        }
    }
}
