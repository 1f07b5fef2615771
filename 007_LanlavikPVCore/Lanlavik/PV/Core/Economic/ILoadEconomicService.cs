/*
 * Declares three lookup loaders: amount kinds, supply cost kinds and harvest price kinds. Each
 * takes its own filter type and returns the matching lookup collection inside a BusinessResult.
 * The three members share no parameters, so they can be called in any order.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Economic
{
    /// <summary>Contract of LoadEconomicService: its public methods.</summary>
    public interface ILoadEconomicService
    {
        BusinessResult<LookupAmountKindCollection> LoadAmountKinds(LookupAmountKindFilter filter);

        BusinessResult<LookupSupplyCostKindCollection> LoadSupplyCostKinds(LookupSupplyCostKindFilter filter);

        BusinessResult<LookupHarvestPriceKindCollection> LoadHarvestPriceKinds(LookupHarvestPriceKindFilter filter);
    }
}
