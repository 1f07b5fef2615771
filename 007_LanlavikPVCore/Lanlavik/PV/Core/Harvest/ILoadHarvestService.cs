/*
 * Declares harvest lookups. LookupHarvest and LookupVegetalProduct lists are loaded by filter.
 * GetUsedHarvests takes an optional harvest year Guid and farm group ids and returns a dictionary
 * from Guid to Guid list.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Harvest.VegetalProduct;
using Lanlavik.PV.Core.Harvest.VegetalProduct;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Harvest
{
    /// <summary>
    /// Contrat du service LoadHarvestService
    /// </summary>
    public interface ILoadHarvestService
    {
        BusinessResult<Dictionary<Guid, List<Guid>>> GetUsedHarvests(Guid? harvestYearId, IList<Guid> farmGroupIds);

        BusinessResult<List<LookupHarvest>> LoadHarvests(LookupHarvestFilter filter);

        BusinessResult<List<LookupVegetalProduct>> LoadVegetalProducts(LookupVegetalProductFilter filter);
    }
}
