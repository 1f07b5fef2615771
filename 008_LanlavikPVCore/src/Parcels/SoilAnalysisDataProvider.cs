using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;

namespace Lanlavik.PV.Core.Parcels
{
    /// <summary>
    /// The soil analyses the screens loaded (the loading lists keep those a soil analysis lookup filter gives), by id.
    /// </summary>
    public class SoilAnalysisDataProvider : DataProviderBase<Guid, Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, LookupSoilAnalysisFilter>
    {
        /// <summary>
        /// The description of the provider (of the Application scope).
        /// </summary>
        public static readonly BusinessDataProviderDescription<SoilAnalysisDataProvider> ApplicationDescription = new BusinessDataProviderDescription<SoilAnalysisDataProvider>(ComponentModel.ObjectScope.Application);

        /// <summary>
        /// Loads the entities of the filter through the loading lists' service (one list for the filter).
        /// </summary>
        protected override IEnumerable<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis> LoadEntities(LookupSoilAnalysisFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            List<LookupLoadingEntity> loaded = ServiceProviderHelper<Lanlavik.PV.Core.ILoadService>.Instance.LoadEntities(new List<LookupFilterBase> { parameters }, out businessResult);
            return loaded == null ? null : loaded.Where(item => item.Entities != null).SelectMany(item => item.Entities.OfType<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis>()).ToList();
        }
    }
}
