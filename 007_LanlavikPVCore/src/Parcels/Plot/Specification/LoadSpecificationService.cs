/*
 * Loads plot specifications for lookup lists by passing the plot id, the ids to load, the filter
 * settings, both filter flags and the name unchanged to SpecificationDalService.LoadForLookup.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot.Specification
{
    public class LoadSpecificationService : Lanlavik.ServiceModel.ServiceBase, ILoadSpecificationService
    {
        public BusinessResult<List<LookupSpecification>> LoadSpecifications(Guid plotId, List<Guid> idsToLoad, DefaultFilterSettings settings, bool isOnlySpecificationUsed, bool filterOnFarmPlot, string name)
        {
            // The trailing null is passed as given, and the data layer's result is returned
            // without further checks.
            BusinessResult<List<LookupSpecification>> result = Lanlavik.PV.Core.Parcels.Plot.SpecificationDalService.LoadForLookup(plotId, idsToLoad, settings, isOnlySpecificationUsed, filterOnFarmPlot, name, null);
            return result;
        }
    }
}
