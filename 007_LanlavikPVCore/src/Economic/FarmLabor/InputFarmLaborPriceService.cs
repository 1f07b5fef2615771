/*
 * Service endpoint for the farm labor price input form. Loading filters only by the filter's farm
 * groups, with no third filter. Both operations pass a null connection down to
 * FarmLaborPriceDalService.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.FarmLabor;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic.FarmLabor
{
    public class InputFarmLaborPriceService : ServiceBase, IInputFarmLaborPriceService
    {
        public BusinessResult<FarmLaborPriceCollection> LoadFarmLaborPrices(DefaultFilterSettings filter)
        {
            return FarmLaborPriceDalService.LoadFarmLaborPrices(filter.FarmGroupIds, null, null);
        }

        public BusinessResult UpdateFarmLaborPrice(FarmLaborPriceCollection farmLaborPriceCollection)
        {
            return FarmLaborPriceDalService.UpdateFarmLaborPrices(farmLaborPriceCollection, null);
        }
    }
}
