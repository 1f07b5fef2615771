/*
 * Contract for vegetal products: counts or loads them by botanical species identifier, or loads
 * them by short identifiers, with BR exposing a result object.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Harvest.VegetalProduct;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Harvest.VegetalProduct
{
  public interface IVegetalProductDAL
  {
    BusinessResult BR { get; }
    int CountFromBotanicalSpeciesId(int botanicalSpeciesId);
    List<Common.Harvest.VegetalProduct.VegetalProduct> LoadFromBotanicalSpeciesId(int botanicalSpeciesId);
    List<Common.Harvest.VegetalProduct.VegetalProduct> LoadFromIds(IEnumerable<short> vegetalProductIds);
  }
}
