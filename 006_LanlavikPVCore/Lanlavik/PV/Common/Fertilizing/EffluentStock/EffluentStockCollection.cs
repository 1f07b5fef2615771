/*
 * A List of EffluentStock, built empty or by enumerating and copying another sequence of stocks.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.EffluentStock
{
    public class EffluentStockCollection : List<EffluentStock>
    {
        public EffluentStockCollection()
        {
        }

        public EffluentStockCollection(IEnumerable<EffluentStock> effluentStocks)
        : base(effluentStocks)
        {
        }
    }
}
