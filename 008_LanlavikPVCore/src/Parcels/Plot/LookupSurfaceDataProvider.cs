using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Data provider of <see cref="LookupSurface"/> (the surface kinds of the plots, SPE and ZNT surfaces), loaded by
    /// filter through ILoadParcelsService.LoadSurfaces.
    /// </summary>
    public sealed class LookupSurfaceDataProvider
        : Common.DataProvider.QueryPVDataProviderBase<LookupSurfaceDataProvider, Guid, LookupSurface, LookupSurfaceFilter>
    {
        /// <inheritdoc/>
        protected override IEnumerable<LookupSurface> LoadData(LookupSurfaceFilter query, out BusinessResult businessResult)
        {
            return this.InstanceOf<ILoadParcelsService>().LoadSurfaces(query, out businessResult);
        }
    }
}
