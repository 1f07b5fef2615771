/*
 * Declares loading farm labor prices under default filter settings and saving a whole collection,
 * with both reporting through the returned BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.FarmLabor;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic.FarmLabor
{
    /// <summary>Contract of InputFarmLaborPriceService: its public methods.</summary>
    public interface IInputFarmLaborPriceService
    {
        BusinessResult<FarmLaborPriceCollection> LoadFarmLaborPrices(DefaultFilterSettings filter);

        BusinessResult UpdateFarmLaborPrice(FarmLaborPriceCollection farmLaborPriceCollection);
    }
}
