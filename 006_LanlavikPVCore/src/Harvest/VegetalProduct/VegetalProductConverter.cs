using Lanlavik.PV.Common.Harvest.VegetalProduct;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Harvest.VegetalProduct
{
    /// <summary>
    /// Vegetal product converter
    /// </summary>
    public static class VegetalProductConverter
    {
        /// <summary>
        /// Convert vegetal product to lookup vegetal product
        /// </summary>
        /// <param name="vegetalProduct">vegetal product to convert</param>
        /// <returns>converted lookup</returns>
        public static LookupVegetalProduct ConvertToLookupVegetalProduct(Common.Harvest.VegetalProduct.VegetalProduct vegetalProduct)
        {
            // Only Id and Name are copied; other product data is dropped.
            var lookupVegetalProduct = new LookupVegetalProduct();
            lookupVegetalProduct.Id = vegetalProduct.Id;
            lookupVegetalProduct.Name = vegetalProduct.Name;

            return lookupVegetalProduct;
        }

        /// <summary>
        /// Convert vegetal products to lookup vegetal products
        /// </summary>
        /// <param name="vegetalProducts">vegetal products to convert</param>
        /// <returns>converted lookups</returns>
        public static List<LookupVegetalProduct> ConvertToLookupVegetalProducts(IEnumerable<Common.Harvest.VegetalProduct.VegetalProduct> vegetalProducts)
        {
            List<LookupVegetalProduct> lookupVegetalProducts = new List<LookupVegetalProduct>();
            // A null sequence throws; an empty one gives an empty list. Order follows the input.
            foreach (var vegetalProduct in vegetalProducts)
            {
                lookupVegetalProducts.Add(VegetalProductConverter.ConvertToLookupVegetalProduct(vegetalProduct));
            }
            return lookupVegetalProducts;
        }
    }
}
