/*
 * Loads lookup specifications for a plot from explicit ids, filter settings, usage and farm plot
 * flags, and a name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Parcels.Plot.Specification
{
    /// <summary>
    /// Contrat du service LoadSpecificationService
    /// </summary>
    public interface ILoadSpecificationService
    {
        BusinessResult<List<LookupSpecification>> LoadSpecifications(Guid plotId, List<Guid> idsToLoad, DefaultFilterSettings settings, bool isOnlySpecificationUsed, bool filterOnFarmPlot, string name);
    }
}
