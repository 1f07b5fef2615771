using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Parcels.CadastralPlot;

namespace Lanlavik.PV.Core.Parcels
{
    /// <summary>
    /// The cadastral plots the screens loaded (the loading lists keep those a cadastral plot lookup filter gives), by id.
    /// </summary>
    public class CadastralPlotDataProvider : DataProviderBase<Guid, Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, LookupCadastralPlotFilter>
    {
        /// <summary>
        /// The description of the provider (of the Context scope).
        /// </summary>
        public static readonly BusinessDataProviderDescription<CadastralPlotDataProvider> Description = new BusinessDataProviderDescription<CadastralPlotDataProvider>(ComponentModel.ObjectScope.Context);

        /// <summary>
        /// Loads the entities of the filter through the loading lists' service (one list for the filter).
        /// </summary>
        protected override IEnumerable<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot> LoadEntities(LookupCadastralPlotFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            List<LookupLoadingEntity> loaded = ServiceProviderHelper<Lanlavik.PV.Core.ILoadService>.Instance.LoadEntities(new List<LookupFilterBase> { parameters }, out businessResult);
            return loaded == null ? null : loaded.Where(item => item.Entities != null).SelectMany(item => item.Entities.OfType<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot>()).ToList();
        }
    }
}
