/*
 * Contract loading standardized organic fertilizer quantities for one farm and harvest year,
 * wrapped in a BusinessResult.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
  public interface IEffluentStockDalService
  {
    BusinessResult<IEnumerable<StandardizedOrganicFertilizerQuantity>> GetStandardizedOrganicFertilizerQuantities(System.Guid farmId, System.Guid harvestYearId);
  }
}
